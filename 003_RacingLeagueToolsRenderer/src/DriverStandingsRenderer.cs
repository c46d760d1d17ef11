/*
 * Adds a statistics column (1st, 2nd and 3rd places, fastest laps, races) to the columns the base
 * renderer builds for driver standings. PrepareData sets the header picture and, when reserves are
 * shown separately, turns on reserve highlighting before any rows are drawn. GetDataLines clones
 * one background row per entry in DriversData, tints it by list index and by reserve role, and
 * draws five text values centred vertically. The rows come back in DriversData order with their
 * headers and the background width, so row i lines up with the same driver in the other columns.
 */
using RacingLeagueTools.Renderer.Helpers;
using RacingLeagueTools.Renderer.Models.Data;
using static RacingLeagueTools.SharedLibrary.ObjectManager;
using Path = System.IO.Path;
using System.Collections.Generic;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.Fonts;

namespace RacingLeagueTools.Renderer
{
	internal class DriverStandingsRenderer : BaseRenderer<DriverStandingsData>
	{
		/// <summary>
		/// Both paths point into the standings asset folder: the driver row here, and a separate
		/// background and header icon for the statistics column.
		/// </summary>
		protected override string DriverLineFile => PathManager.GetPath( "standings", @"\driver_line.png" );
		protected string DataLineFile => PathManager.GetPath( "standings", @"\data_line.png" );
		protected string MainPicture => PathManager.GetPath( "standings", @"\standings_icon.png" );

		public DriverStandingsRenderer() : base() { }

		protected override void PrepareData( DriverStandingsData data )
		{
			base.PrepareData( data );
			data.MainHeaderPicturePath = MainPicture;
			// Separating reserves forces IsSelectReserve on, so reserve rows get the reserve tint
			// even when that option was off.
			if ( data.IsSeparateReserves )
			{
				data.IsSelectReserve = true;
			}
		}

		protected override IList<(ImageElement lineElement, IList<Image> lines, IList<TextElement> columnHeaders, int width)> GetColumns( DriverStandingsData data )
		{
			var resultingColumns = base.GetColumns( data );

			// The statistics column is appended after every base column, so it is always drawn
			// last.
			resultingColumns.Add( GetDataLines( data ) );

			return resultingColumns;
		}

		protected (ImageElement columnElement, IList<Image> lines, IList<TextElement> columnHeaders, int maxColumnWidth) GetDataLines( DriverStandingsData data )
		{
			var lineElement = ImageElements["dataLine"];
			var resultingLines = new List<Image>();
			var background = TryAssetImageLoad( DataLineFile );
			// The reported column width is the background's width, because every row is a clone of
			// that image.
			var driverLineWidth = background.Width;

			var winsTextElement = TextElements["dataTextWins"];
			var silversTextElement = TextElements["dataTextSilvers"];
			var bronzesTextElement = TextElements["dataTextBronzes"];
			var fastLapsTextElement = TextElements["dataTextFastLaps"];
			var startsTextElement = TextElements["dataTextStarts"];

			// Each header's X is the matching value element's X plus the row element's left
			// margin, e.g. a value at 40 with margin 10 puts the header at 50.
			var resultingColumnHeaders = new List<TextElement>
			{
				new TextElement( "1st" ).SetPositionX( winsTextElement.Position.X ).AddPositionX( lineElement.MarginLeft ),
				new TextElement( "2nd" ).SetPositionX( silversTextElement.Position.X  ).AddPositionX( lineElement.MarginLeft ),
				new TextElement( "3rd" ).SetPositionX( bronzesTextElement.Position.X  ).AddPositionX( lineElement.MarginLeft ),
				new TextElement( "FL" ).SetPositionX( fastLapsTextElement.Position.X  ).AddPositionX( lineElement.MarginLeft ),
				new TextElement( "Races" ).SetPositionX( startsTextElement.Position.X  ).AddPositionX( lineElement.MarginLeft )
			};

			//render drivers
			for ( int i = 0; i < data.DriversData.Count; i++ )
			{
				// Tint is picked by index: 0 gets Top1 if enabled, otherwise Top3; indices 0 to 2
				// get Top3; indices from 10 up get OutOf10; indices 3 to 9 stay plain. The reserve
				// tint is then applied on top of any position tint.
				var driver = data.DriversData[ i ];

				//	render
				var driverLine = background.CloneImage();

				//colorize by pos
				if ( i == 0 && data.IsSelectTop1 )
					driverLine = driverLine.ColorizeImage( ImageElements["driverLineColorizeTop1"].Color, 100, false );
				else if ( i < 3 && data.IsSelectTop3 )
					driverLine = driverLine.ColorizeImage( ImageElements["driverLineColorizeTop3"].Color, 100, false );
				else if ( i > 9 && data.IsSelectOutOf10 )
					driverLine = driverLine.ColorizeImage( ImageElements["driverLineColorizeOutOf10"].Color, 100, false );

				//colorize if reserve
				if ( data.IsSelectReserve && driver.Role == DriverRole.Reserve )
					driverLine = driverLine.ColorizeImage( ImageElements["driverLineColorizeReserve"].Color, 100, false );

				// Each value is drawn from a Copy, so the shared template elements keep their
				// settings for the next row.
				winsTextElement
					.Copy()
					.SetText( driver.Wins )
					.SetVerticalCenterOf( driverLine )
					.Render( ref driverLine );
				silversTextElement
					.Copy()
					.SetText( driver.Silvers )
					.SetVerticalCenterOf( driverLine )
					.Render( ref driverLine );
				bronzesTextElement
					.Copy()
					.SetText( driver.Bronzes )
					.SetVerticalCenterOf( driverLine )
					.Render( ref driverLine );
				fastLapsTextElement
					.Copy()
					.SetText( driver.FastLaps )
					.SetVerticalCenterOf( driverLine )
					.Render( ref driverLine );
				startsTextElement
					.Copy()
					.SetText( driver.Starts )
					.SetVerticalCenterOf( driverLine )
					.Render( ref driverLine );

				// Rows are added in DriversData order with no skipping, one per driver.
				resultingLines.Add( driverLine );
			}

			return ( lineElement, resultingLines, resultingColumnHeaders, driverLineWidth );
		}
	}
}
