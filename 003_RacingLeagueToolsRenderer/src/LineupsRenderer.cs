/*
 * Builds lineup images in which each driver is one row: the row is tinted by team colour or
 * reserve role and shows a team colour bar, the team or car name, an optional picture and caption,
 * a name shrunk to fit, badge icons, a text badge and ExtData1. PrepareData upper-cases team
 * names. GetDriverLines builds the rows in DriversData order. RenderColumn stacks them and reads
 * CurrentData.DriversData by row index to pick a gap, so the rows and the driver list must stay in
 * the same order.
 */
using RacingLeagueTools.Renderer.Helpers;
using RacingLeagueTools.Renderer.Models;
using RacingLeagueTools.Renderer.Models.Data;
using static RacingLeagueTools.SharedLibrary.ObjectManager;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.Linq;
using Path = System.IO.Path;

namespace RacingLeagueTools.Renderer
{
	internal class LineupsRenderer : BaseRenderer<LineupData>
	{
		protected override string DriverLineFile => PathManager.GetPath( "lineups", @"\driver_line.png" );
		protected string MainPicture => PathManager.GetPath( "lineups", @"\lineups_icon.png" );

		public LineupsRenderer() : base() { }

		protected override void PrepareData( LineupData data )
		{
			base.PrepareData( data );
			data.MainHeaderPicturePath = MainPicture;

			// ToUpper makes the ordinal team comparison in RenderColumn ignore differences in
			// letter case between entries.
			foreach ( var driver in data.DriversData )
			{
				if ( !string.IsNullOrEmpty( driver.Team ) )
					driver.Team = driver.Team.ToUpper();
			}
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
			// When there are no lines, nothing is drawn and posY stays the same.
			if ( lines == null || lines.Count == 0 ) return;

			if ( columnHeaders != null )
			{
				// Headers are placed against the first line, so they follow that row's height and
				// position.
				foreach ( var header in columnHeaders )
					RenderColumnHeader( ref host, header, parentLeft, posY, lines[ 0 ] );
			}

			for ( int i = 0; i < lines.Count; i++ )
			{
				var line = lines[ i ];

				var filledLine = lineElement
					.Copy()
					.SetImage( line )
					.SetPositionY( posY )
					.RenderRightOf( ref host, parentLeft );
				// Only the drawn pixels on host are needed, so the temporary row element is
				// disposed right away.
				filledLine.Dispose();

				// The normal line gap is the default. The reserve gap applies only at the step
				// from a non-reserve to a reserve and takes priority over a team change. Any other
				// change of Team uses the team gap.
				var lineSpaceBottom = GlobalSettings[ "spacesBetweenLines" ];

				var driver = CurrentData.DriversData[ i ];
				// The last row has no driver below it, so it keeps the normal gap, which is
				// removed again after the loop.
				var driverBelow = i < ( CurrentData.DriversData.Count - 1 ) ? CurrentData.DriversData[ i + 1 ] : null;
				if ( driverBelow != null )
				{
					if ( driver.Role != DriverRole.Reserve && driverBelow.Role == DriverRole.Reserve )
						lineSpaceBottom = GlobalSettings[ "spacesBetweenReserves" ];
					else if ( !string.Equals( driver.Team, driverBelow.Team ) )
						lineSpaceBottom = GlobalSettings[ "spacesBetweenTeams" ];
				}

				// For example, two rows 40 high with a gap of 4 move posY by 88, then 84 after the
				// trailing gap is removed.
				posY = posY + line.Height + lineSpaceBottom;
			}

			posY -= GlobalSettings[ "spacesBetweenLines" ];
		}

		protected override ( ImageElement lineElement, IList<Image> lines, IList<TextElement> columnHeaders, int width ) GetDriverLines( LineupData data )
		{
			var resultingLines = new List<Image>();
			var resultingColumnHeaders = new List<TextElement>();

			// The Races header is added only when at least one driver has ExtData1, so the header
			// list can be empty.
			if ( data.DriversData.Any( d => !string.IsNullOrEmpty( d.ExtData1 ) ) )
			{
				resultingColumnHeaders.Add(
					new TextElement()
					.SetPositionX( TextElements["extData1"].Position.X )
					.SetText( "Races" )
				);
			}

			var lineElement = ImageElements["driverLine"];
			var background = TryAssetImageLoad( DriverLineFile );
			var driverLineWidth = background.Width;
			var addingDriverPicture = data.IsRenderDriverPicture;
			var addingDriverPictureDescription = data.IsRenderDriverPictureDescription;
			// Pictures and captions are turned off when no driver has a path or a caption.
			if ( data.Drivers.All( d => string.IsNullOrEmpty( d.PicturePath ) ) )
				addingDriverPicture = false;
			if ( data.Drivers.All( d => string.IsNullOrEmpty( d.PictureDescription ) ) )
				addingDriverPictureDescription = false;

			var driverPictureElementPosition = ImageElements["driverPicture"].Position;
			var driverPictureDescriptionElementPosition = TextElements["driverPictureDescription"].Position;
			var driverNameElementPosition = TextElements["driverName"].Position;
			var teamElementPositionX = TextElements["teamName"].Position.X;

			// Lineups based on drivers put the car name at the carName X position instead of the
			// team name.
			if ( data.LineupsBasedType == DAL.Entities.Base.LineupsBasedType.Driver )
			{
				teamElementPositionX = TextElements["carName"].Position.X;
			}

			// A caption needs a picture, so it is dropped without one. The name position is chosen
			// from three layouts: no picture, picture only, or picture with caption.
			if ( !addingDriverPicture )
			{
				addingDriverPictureDescription = false;

				driverNameElementPosition = TextElements["driverNameNoPicture"].Position;
			}
			else if ( !addingDriverPictureDescription )
			{
				driverNameElementPosition = TextElements["driverNameWithOnlyPicture"].Position;
			}

			//render drivers
			for ( int i = 0; i < data.DriversData.Count; i++ )
			{
				// Reserve rows get the fixed reserve tint at 100. Other rows are tinted with the
				// team colour at lineBgColorizeIntensity.
				var driver = data.DriversData[ i ];

				//	render
				var driverLine = background.CloneImage();

				//colorize by role
				if ( driver.Role == DriverRole.Reserve )
					driverLine = driverLine.ColorizeImage( ImageElements["driverLineColorizeReserve"].Color, 100, false );
				else
					driverLine = driverLine.ColorizeImage( driver.TeamColor.GetColor(), GlobalSettings["lineBgColorizeIntensity"], false );
				
				//add team colour line
				if ( !driver.TeamColor.GetColor().IsDefault() && !( driver.Role == DriverRole.Reserve ) )
				{
					// The team bar is a rectangle whose top-left corner is teamLabel and whose
					// size is teamLabelWidth by teamLabelHeight. It is drawn only for non-reserves
					// whose colour is not the default.
					driverLine.Mutate( x => x.FillPolygon( driver.TeamColor.GetColor(), new PointF[]
					{
						new PointF(ImageElements["teamLabel"].Position.X, ImageElements["teamLabel"].Position.Y),
						new PointF(ImageElements["teamLabel"].Position.X + GlobalSettings["teamLabelWidth"], ImageElements["teamLabel"].Position.Y),
						new PointF(ImageElements["teamLabel"].Position.X + GlobalSettings["teamLabelWidth"], ImageElements["teamLabel"].Position.Y + GlobalSettings["teamLabelHeight"]),
						new PointF(ImageElements["teamLabel"].Position.X, ImageElements["teamLabel"].Position.Y + GlobalSettings["teamLabelHeight"])
					} ) );
				}

				//add reserve team
				if ( driver.Role == DriverRole.Reserve )
					driver.Team = "reserve";

				//get needed teamText
				var teamTextElement = TextElements["teamName"];
				if ( data.LineupsBasedType == DAL.Entities.Base.LineupsBasedType.Driver )
				{
					teamTextElement = TextElements["carName"];
				}

				// Just above, reserves have their Team changed to "reserve" on the data item
				// itself, so RenderColumn later sees that value for them as well.
				var renderedTeamTextElement = teamTextElement
					.Copy()
					.SetText( driver.Team )
					.SetPositionX( teamElementPositionX )
					.SetVerticalCenterOf( driverLine )
					.Render( ref driverLine );

				//add driver picture
				if ( addingDriverPicture )
				{
					var pict = ImageElements["driverPicture"]
						.Copy()
						.SetImage( TryImageLoad( driver.PicturePath ) )
						.SetVerticalCenterOf( driverLine )
						.Render( ref driverLine );
					// The picture element is disposed once it has been drawn onto the row.
					pict.Dispose();
				}

				//add driver picture desc
				if ( addingDriverPictureDescription )
				{
					TextElements["driverPictureDescription"]
						.Copy()
						.SetText( driver.PictureDescription )
						.SetVerticalCenterOf( driverLine )
						.Render( ref driverLine );
				}

				//render icons near the driver name if they are exist
				var badgeIcons = GetDriverBadgeIcons( driver.BadgeIcons );
				var renderedIconElements = new List<ImageElement>();
				// Icon widths, margins included, are summed so the space for the name can be
				// worked out before the name is drawn.
				var allIconElementsWidth = 0;

				//get default empty badge
				var driverBadgeElement = TextElements["driverBadge"]
					.Copy()
					.SetText( driver.Badge );
				
				//has any badge images 
				if ( badgeIcons != null )
				{
					//prepare badge images
					for ( var icoIndex = 0; icoIndex < badgeIcons.Count; icoIndex++ )
					{
						// The first icon's left margin is its own plus the badge's left margin. If
						// more icons follow, its right margin becomes its right padding. Middle
						// icons get a left margin of 0 and their padding as right margin. The last
						// icon (when there are two or more) gets a left margin of 0. After the
						// icons, the badge's left margin is set to 0 because it follows them.
						var badgeIcon = badgeIcons[ icoIndex ];

						//create badge element
						var iconElement = ImageElements["driverBadgeIcon"]
							.Copy()
							.SetImage( badgeIcon )
							.SetPositionY( driverBadgeElement.Position.Y )
							.ProcessScaling();

						//fix for first image element
						if ( icoIndex == 0 )
							iconElement = iconElement
								.SetMargin( Direction.Left, iconElement.MarginLeft + driverBadgeElement.MarginLeft );

						//increase right margin for first element to compensate a space with normal badge icon
						if ( icoIndex == 0 && badgeIcons.Count > 1 )
							iconElement = iconElement
								.SetMargin( Direction.Right, iconElement.PaddingRight );

						//reduce extra space between badge icons to zero
						if ( icoIndex > 0 && icoIndex < ( badgeIcons.Count - 1 ) )
							iconElement = iconElement
								.SetMargin( Direction.Left, 0 )
								.SetMargin( Direction.Right, iconElement.PaddingRight );
						if ( icoIndex > 0 && icoIndex == ( badgeIcons.Count - 1 ) )
							iconElement = iconElement
								.SetMargin( Direction.Left, 0 );
							
						//calculate rendered elementWidth
						allIconElementsWidth += iconElement.GetWidth( true );

						//add element to render list
						renderedIconElements.Add( iconElement );
					}

					//normilize badge x position
					driverBadgeElement
						.SetMargin( Direction.Left, 0 );
				}

				//driver name compress
				var expectMaxWidth = 
					driverLineWidth - 
					( renderedTeamTextElement.GetWidth() ) -
                    driverBadgeElement.GetWidth( true ) -
					allIconElementsWidth -
					driverNameElementPosition.X - 
					GlobalSettings["driverNameCompressFreeSpace"];
                // The name width limit is the row width minus the team text, badge, icons, name X
                // and the free-space setting, e.g. 800-150-30-0-120-20=480. The DNF style is
                // applied before Compress, so the compressed width is measured in that style.
                TextElement driverNameElement = TextElements["driverName"]
					.Copy()
					.SetText( driver.Name )
					.UpdateIf( driver.IsFinished == false, TextElements["driverNameDnf"] )
					.Compress( expectMaxWidth )
					.SetPosition( driverNameElementPosition )
					.SetVerticalCenterOf( driverLine )
					.Render( ref driverLine )
					.MovePositionRight(); //add empty positioning

				//render driver name element copy
				if ( badgeIcons == null )
				{
					// Without icons, the badge goes straight after the name. With icons, each one
					// is placed right of the previous element, and the badge goes after the last
					// icon.
					driverBadgeElement
					  .RenderRightOf( ref driverLine, driverNameElement );
				}
				else
				{
					GraphicElement closestLeftElement = driverNameElement;

					foreach ( var iconElement in renderedIconElements )
					{
						closestLeftElement = iconElement
							.RenderRightOf( ref driverLine, closestLeftElement );
					}

					driverBadgeElement
					  .RenderRightOf( ref driverLine, closestLeftElement );
				}

				//render ext data 1
				TextElements["extData1"]
					.Copy()
					.SetText( driver.ExtData1 )
					.SetVerticalCenterOf( driverLine )
					.Render( ref driverLine )
					.MovePositionRight(); //add empty positioning

				// Every driver produces exactly one row, which keeps row indices matched to
				// DriversData in RenderColumn.
				resultingLines.Add( driverLine );
			}

			return ( lineElement, resultingLines, resultingColumnHeaders, driverLineWidth );
		}
	}
}
