/*
 * Lays out qualifying results. PrepareData records the combined flag and, when column data exists,
 * transposes it against the driver list. GetColumns appends one rendered column per entry after
 * the base columns: stint columns are built by GetStintsLines, and other columns by
 * GetDataColumnItems together with the previous non-stint column. RenderColumn stacks each
 * column's rows with no left margin and, in combined mode, adds larger gaps after the 10th and
 * 15th rows.
 */
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer.Helpers;
using RacingLeagueTools.Renderer.Models.Data;
using static RacingLeagueTools.SharedLibrary.ObjectManager;
using SixLabors.ImageSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Path = System.IO.Path;

namespace RacingLeagueTools.Renderer
{
	internal class QualResultsRenderer : BaseRenderer<QualResultsData>
	{
		/// <summary>
		/// IsCombined is set in PrepareData and read in RenderColumn, so it reflects the last data
		/// prepared.
		/// </summary>
		private bool IsCombined { get; set; } = false;

		public QualResultsRenderer() : base() { }

		protected override void PrepareData( QualResultsData data )
		{
			base.PrepareData( data );

			IsCombined = data.IsCombined;

			if ( data.ColumnsData != null )
				data.ColumnsData = ColumnDataValues
					.TransposeColumns(
						data.Drivers.ToList<IDriverDataValues>(),
						data.ColumnsData
					);
		}

		protected override IList<( ImageElement lineElement, IList<Image> lines, IList<TextElement> columnHeaders, int width )> GetColumns( QualResultsData data )
		{
			var resultingColumns = base.GetColumns( data );

			// With no drivers or no column data, only the base columns are returned.
			if ( data.Drivers == null || data.Drivers.Count == 0 || data.ColumnsData == null )
				return resultingColumns;

			// Stint columns do not update previousDataValue, so each data column receives the last
			// non-stint column before it. The first receives null.
			ColumnDataValues previousDataValue = null;

			for ( var columnIndex = 0; columnIndex < data.ColumnsData.Count; columnIndex++ )
			{
				var column = data.ColumnsData[ columnIndex ];

				if ( column.Type == DataValueType.Stints )
				{
					resultingColumns.Add( GetStintsLines( column ) );
				}
				else
				{
					resultingColumns.Add( GetDataColumnItems( column, previousDataValue ) );

					previousDataValue = column;
				}
			}
			
			return resultingColumns;
		}

		protected override void RenderColumn(
			ref Image host,
			ImageElement lineElement,
			IList<Image> lines,
			GraphicElement parentLeft,
			ref int posY,
			IList<TextElement> columnHeaders
		)
		{
			if ( lines == null || lines.Count == 0 ) return;

			if ( columnHeaders != null )
			{
				foreach ( var header in columnHeaders )
					RenderColumnHeader( ref host, header, parentLeft, posY, lines[ 0 ] );
			}

			for ( int i = 0; i < lines.Count; i++ )
			{
				var line = lines[ i ];

				// The left margin is set to zero so each row sits directly against parentLeft.
				var filledLine = lineElement
					.Copy()
					.SetMargin( Direction.Left, 0 )
					.SetImage( line )
					.SetPositionY( posY )
					.RenderRightOf( ref host, parentLeft );
				filledLine.Dispose();

				// In combined mode, the row at index 9 or 14 gets five extra gaps, e.g. 4 + 20 =
				// 24 after the 10th and 15th rows.
				posY = posY + line.Height + GlobalSettings["spacesBetweenLines"];

				//add extra space for the second column group
				if ( IsCombined && ( i == 9 || i == 14 ) )
					posY = posY + GlobalSettings["spacesBetweenLines"] * 5;
			}

			// The gap added after the final row is removed, so posY ends at the bottom of that
			// row.
			posY -= GlobalSettings["spacesBetweenLines"];
		}
	}
}
