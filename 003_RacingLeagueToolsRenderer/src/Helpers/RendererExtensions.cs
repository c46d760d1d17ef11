/*
 * Extension methods that place text and image elements on an ImageSharp image and lay them out one
 * after another. Render draws an element at its Position, offset by margins that depend on its
 * alignment. The MovePosition methods then shift Position across the drawn size. RenderOf chains
 * these steps: it anchors the element at a parent's edge, draws it, and leaves its Position on the
 * far edge so that it can serve as the parent of the next element. The Update, Colorize and center
 * helpers adjust elements before they are drawn.
 */
using RacingLeagueTools.DAL.Entities.Base;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace RacingLeagueTools.Renderer.Helpers
{
    /// <summary>
    /// Every method that takes an element changes that element in place and returns the same
    /// instance, so calls can be chained.
    /// </summary>
    public static class RendererExtensions
    {
        /// <summary>
        /// The host is passed by ref because with isHostClone the caller's variable is replaced by
        /// a new image carrying the text, and the image it held before is left undrawn. The
        /// element's own Position is not changed here.
        /// </summary>
        public static TextElement Render(this TextElement source, ref Image host, bool isHostClone = false)
        {
            // Only null skips drawing here. An empty string still goes on to DrawText, unlike
            // RenderOf, which treats null and empty alike.
            if (source.Text is null) return source;

            // position calculation depends on horizontal and vertical text alignment
            int x = source.Position.X;
            // Centered text gets no horizontal margin shift, and any other alignment value leaves
            // x as it is.
            switch (source.TextOptions.HorizontalAlignment)
            {
                case HorizontalAlignment.Left: x += source.MarginLeft; break;
                case HorizontalAlignment.Right: x -= source.MarginRight; break;
            }

            // Margins only shift the origin. The text is drawn around the origin according to the
            // alignment that TextOptions carries.
            int y = source.Position.Y;
            switch (source.TextOptions.VerticalAlignment)
            {
                case VerticalAlignment.Top: y += source.MarginTop; break;
                case VerticalAlignment.Bottom: y -= source.MarginBottom; break;
                // Center shifts by the difference of the two margins. For example, MarginTop 8 and
                // MarginBottom 3 move y down by 5.
                case VerticalAlignment.Center: y += source.MarginTop - source.MarginBottom; break;
            }

            var newPoint = new Point(x, y);
            // A new TextOptions is built from the element's options, so the Origin and Font set
            // here stay out of the stored options. A negative WrappingLength is clamped to 0.
            var textOptions = new TextOptions(source.TextOptions)
            {
                Origin = newPoint,
                Font = source.Font,
                WrappingLength = source.TextOptions.WrappingLength > 0 ? source.TextOptions.WrappingLength : 0
            };

            try
            {
                // With isHostClone, Clone returns a drawn copy that replaces host. Otherwise
                // Mutate draws onto the existing host image.
                if (isHostClone)
                    host = host.Clone(x => x.DrawText(textOptions, source.Text, source.Color));
                else
                    host.Mutate(x => x.DrawText(textOptions, source.Text, source.Color));
            }
            catch (SixLabors.ImageSharp.ImageProcessingException)
            {
                // ImageSharp processing failures while drawing the string are reported to callers
                // as InvalidOperationException.
                throw new InvalidOperationException("Invalid string (check driver name, etc)");
            }
            return source;
        }

        /// <summary>
        /// Moves Position past the text's width, measured by RendererHelpers.GetTextWidth, so the
        /// next element can start after it. Right-aligned text already has Position on its right
        /// edge, so it is left where it is.
        /// </summary>
        public static TextElement MovePositionRight(this TextElement source)
        {
            int x = source.Position.X;
            int desiredWidth = RendererHelpers.GetTextWidth(source);

            switch (source.TextOptions.HorizontalAlignment)
            {
                // Left-aligned text is drawn from x + MarginLeft, so its right edge is x +
                // MarginLeft + width. For example, x 100, MarginLeft 4 and width 50 give 154.
                case HorizontalAlignment.Left: x += desiredWidth + source.MarginLeft; break;
                case HorizontalAlignment.Right: break;
                // Center moves by half the measured width plus MarginLeft minus MarginRight, e.g.
                // width 80, MarginLeft 5, MarginRight 2 gives x + 43.
                case HorizontalAlignment.Center: x += desiredWidth / 2 + source.MarginLeft - source.MarginRight; break;
            }

            source.Position = new Point(x, source.Position.Y);
            return source;
        }

        /// <summary>
        /// Mirror of MovePositionRight: only Right and Center alignments move, and Left-aligned
        /// text keeps Position on its left edge.
        /// </summary>
        public static TextElement MovePositionLeft(this TextElement source)
        {
            int x = source.Position.X;
            int desiredWidth = RendererHelpers.GetTextWidth(source);

            switch (source.TextOptions.HorizontalAlignment)
            {
                case HorizontalAlignment.Left: break;
                case HorizontalAlignment.Right: x -= desiredWidth + source.MarginRight; break;
                // For example, width 80, MarginRight 2 and MarginLeft 5 give x − 37.
                case HorizontalAlignment.Center: x -= desiredWidth / 2 + source.MarginRight - source.MarginLeft; break;
            }

            source.Position = new Point(x, source.Position.Y);
            return source;
        }

        /// <summary>
        /// Height comes from RendererHelpers.GetTextHeight with false as its second argument. Only
        /// Top and Center alignments move y.
        /// </summary>
        public static TextElement MovePositionDown(this TextElement source)
        {
            int y = source.Position.Y;
            int desiredHeight = RendererHelpers.GetTextHeight(source, false);

            switch (source.TextOptions.VerticalAlignment)
            {
                // For example, y 20, MarginTop 6 and height 30 give 56.
                case VerticalAlignment.Top: y += desiredHeight + source.MarginTop; break;
                case VerticalAlignment.Bottom: break;
                case VerticalAlignment.Center: y += desiredHeight / 2 + source.MarginTop - source.MarginBottom; break;
            }

            source.Position = new Point(source.Position.X, y);
            return source;
        }

        /// <summary>
        /// Bottom-aligned text moves up by its height plus MarginBottom. Center moves by half the
        /// height and, unlike MovePositionDown, takes no margins into account.
        /// </summary>
        public static TextElement MovePositionUp(this TextElement source)
        {
            int y = source.Position.Y;
            int desiredHeight = RendererHelpers.GetTextHeight(source, false);

            switch (source.TextOptions.VerticalAlignment)
            {
                case VerticalAlignment.Top: break;
                case VerticalAlignment.Bottom: y -= desiredHeight + source.MarginBottom; break;
                case VerticalAlignment.Center: y -= desiredHeight / 2; break;
            }

            source.Position = new Point(source.Position.X, y);
            return source;
        }

        /// <summary>
        /// Places the text next to parent in the given direction, draws it, and then moves Position
        /// to the text's far edge. Calling it again with the returned element as the next parent
        /// lays elements out in a row or column.
        /// </summary>
        public static TextElement RenderOf(this TextElement source, ref Image host, GraphicElement parent, bool isHostClone = false, Direction direction = Direction.Right)
        {
            // Null or empty text draws nothing. The element still takes the parent's edge on the
            // direction's axis, and its margins are zeroed so that an element chained after it
            // starts at that same edge with no added gap.
            if (string.IsNullOrEmpty(source.Text))
            {
                switch (direction)
                {
                    case Direction.Right:
                        source.SetPositionX(parent.Position.X + parent.MarginRight);
                        break;
                    case Direction.Left:
                        source.SetPositionX(parent.Position.X - parent.MarginLeft);
                        break;
                    case Direction.Down:
                        source.SetPositionY(parent.Position.Y + parent.MarginBottom);
                        break;
                    case Direction.Up:
                        source.SetPositionY(parent.Position.Y - parent.MarginTop);
                        break;
                }
                source.MarginLeft = 0;
                source.MarginRight = 0;
                source.MarginTop = 0;
                source.MarginBottom = 0;
                return source;
            }
            // A non-empty text element needs both Font and TextOptions, because Render and the
            // text measurement read them.
            if (source.Font is null || source.TextOptions is null) throw new ArgumentException("Invalid text element");

            // A zero coordinate is treated as unset and falls back to the parent's. The
            // direction's own axis is overwritten below anyway, so this only affects the other
            // axis.
            int x = source.Position.X;
            if (x == 0) x = parent.Position.X;
            int y = source.Position.Y;
            if (y == 0) y = parent.Position.Y;
            switch (direction)
            {
                // parent.MarginRight should also be considered
                case Direction.Right: x = parent.Position.X + parent.MarginRight; source.TextOptions.HorizontalAlignment = HorizontalAlignment.Left; break;
                // The alignment is written into the element's own TextOptions, so after the call
                // the element keeps the forced alignment. Each direction forces the alignment that
                // grows the text away from the parent.
                case Direction.Left: x = parent.Position.X - parent.MarginLeft; source.TextOptions.HorizontalAlignment = HorizontalAlignment.Right; break;
                case Direction.Down: y = parent.Position.Y + parent.MarginBottom; source.TextOptions.VerticalAlignment = VerticalAlignment.Top; break;
                case Direction.Up: y = parent.Position.Y - parent.MarginTop; source.TextOptions.VerticalAlignment = VerticalAlignment.Bottom; break;
            }

            source.Position = new Point(x, y);
            // Render returns the same instance; the assignment does not swap the element. The host
            // may be replaced if isHostClone is set.
            source = Render(source, ref host, isHostClone);

            switch (direction)
            {
                // Worked example for Right: parent X 100 and MarginRight 10 put Position at 110.
                // Render draws at 110 + MarginLeft 4 = 114, and with width 50 MovePositionRight
                // leaves X at 164.
                case Direction.Right: MovePositionRight(source); break;
                case Direction.Left: MovePositionLeft(source); break;
                case Direction.Down: MovePositionDown(source); break;
                case Direction.Up: MovePositionUp(source); break;
            }
            return source;
        }

        /// <summary>
        /// The four wrappers below only fix the direction passed to RenderOf.
        /// </summary>
        public static TextElement RenderRightOf(this TextElement source, ref Image host, GraphicElement parent, bool isHostClone = false) => RenderOf(source, ref host, parent, isHostClone, Direction.Right);

        public static TextElement RenderLeftOf(this TextElement source, ref Image host, GraphicElement parent, bool isHostClone = false) => RenderOf(source, ref host, parent, isHostClone, Direction.Left);

        public static TextElement RenderUpOf(this TextElement source, ref Image host, GraphicElement parent, bool isHostClone = false) => RenderOf(source, ref host, parent, isHostClone, Direction.Up);

        public static TextElement RenderDownOf(this TextElement source, ref Image host, GraphicElement parent, bool isHostClone = false) => RenderOf(source, ref host, parent, isHostClone, Direction.Down);

        /// <summary>
        /// Applies any pending scale to the element's image in place with the Lanczos8 resampler.
        /// ImageSharp keeps the aspect ratio when one of the two sizes is 0, so setting only
        /// ScaleWidth or only ScaleHeight scales proportionally.
        /// </summary>
        public static ImageElement ProcessScaling(this ImageElement source)
        {
            if (source.Image is null) return source;

            if (source.ScaleWidth > 0 || source.ScaleHeight > 0)
            {
                source.Image.Mutate(x => x.Resize(source.ScaleWidth, source.ScaleHeight, SixLabors.ImageSharp.Processing.KnownResamplers.Lanczos8));
                // The scale values are cleared once applied, so later renders of the same element
                // do not resize the image again.
                source.ScaleWidth = 0;
                source.ScaleHeight = 0;
            }
            return source;
        }

        /// <summary>
        /// Unlike text, image offsets include the image's own size, so Position marks the edge or
        /// the center named by the alignment rather than the drawing origin.
        /// </summary>
        public static ImageElement Render(this ImageElement source, ref Image host, bool isHostClone = false)
        {
            if (source.Image is null) return source;

            // Scaling has to happen first because the offsets below read the image's width and
            // height.
            ProcessScaling(source);

            // position calculation depends on horizontal and vertical alignment
            int x = source.Position.X;
            switch (source.HorizontalAlignment)
            {
                case HorizontalAlignment.Left: x += source.MarginLeft; break;
                // Right alignment puts the image's right edge at Position minus MarginRight. For
                // example, Position 300, MarginRight 10 and width 80 draw from x 210.
                case HorizontalAlignment.Right: x -= source.MarginRight + source.Image.Width; break;
                case HorizontalAlignment.Center: x -= source.Image.Width / 2; break;
            }

            int y = source.Position.Y;
            switch (source.VerticalAlignment)
            {
                case VerticalAlignment.Top: y += source.MarginTop; break;
                case VerticalAlignment.Bottom: y -= source.MarginBottom + source.Image.Height; break;
                // For example, y 100, height 40, MarginTop 6 and MarginBottom 2 give a drawing y
                // of 100 − (20 + 4) = 76.
                case VerticalAlignment.Center: y -= source.Image.Height / 2 + source.MarginTop - source.MarginBottom; break;
            }

            var newPoint = new Point(x, y);
            // The image is drawn at full opacity. As with text, isHostClone replaces host with a
            // drawn copy.
            if (isHostClone)
                host = host.Clone(x => x.DrawImage(source.Image, newPoint, 1));
            else
                host.Mutate(x => x.DrawImage(source.Image, newPoint, 1));
            return source;
        }

        /// <summary>
        /// The image MovePosition methods need Image to be set, because they read its size
        /// directly. They move Position past the image's width or height the same way the text
        /// versions do.
        /// </summary>
        public static ImageElement MovePositionRight(this ImageElement source)
        {
            int x = source.Position.X;
            int desiredWidth = source.Image.Width;

            switch (source.HorizontalAlignment)
            {
                case HorizontalAlignment.Left: x += desiredWidth + source.MarginLeft; break;
                // Right-aligned images already have Position on their right edge.
                case HorizontalAlignment.Right: break;
                case HorizontalAlignment.Center: x += desiredWidth / 2 + source.MarginLeft - source.MarginRight; break;
            }

            source.Position = new Point(x, source.Position.Y);
            return source;
        }

        public static ImageElement MovePositionLeft(this ImageElement source)
        {
            int x = source.Position.X;
            int desiredWidth = source.Image.Width;

            switch (source.HorizontalAlignment)
            {
                case HorizontalAlignment.Left: break;
                case HorizontalAlignment.Right: x -= desiredWidth + source.MarginRight; break;
                // For example, width 80, MarginRight 2 and MarginLeft 5 give x − 37.
                case HorizontalAlignment.Center: x -= desiredWidth / 2 + source.MarginRight - source.MarginLeft; break;
            }

            source.Position = new Point(x, source.Position.Y);
            return source;
        }

        public static ImageElement MovePositionDown(this ImageElement source)
        {
            int y = source.Position.Y;
            int desiredHeight = source.Image.Height;

            switch (source.VerticalAlignment)
            {
                case VerticalAlignment.Top: y += desiredHeight + source.MarginTop; break;
                case VerticalAlignment.Bottom: break;
                // For example, y 50, height 40, MarginTop 6 and MarginBottom 2 give 74.
                case VerticalAlignment.Center: y += desiredHeight / 2 + source.MarginTop - source.MarginBottom; break;
            }
            source.Position = new Point(source.Position.X, y);
            return source;
        }

        public static ImageElement MovePositionUp(this ImageElement source)
        {
            int y = source.Position.Y;
            int desiredHeight = source.Image.Height;

            switch (source.VerticalAlignment)
            {
                case VerticalAlignment.Top: break;
                case VerticalAlignment.Bottom: y -= desiredHeight + source.MarginBottom; break;
                // Center moves by half the height only, without the margins.
                case VerticalAlignment.Center: y -= desiredHeight / 2; break;
            }
            source.Position = new Point(source.Position.X, y);
            return source;
        }

        /// <summary>
        /// Same flow as the text RenderOf: anchor at the parent's edge, force the alignment, draw,
        /// then move Position past the image. No Font check is needed here.
        /// </summary>
        public static ImageElement RenderOf(this ImageElement source, ref Image host, GraphicElement parent, bool isHostClone = false, Direction direction = Direction.Right)
        {
            // A missing image, which RenderIf(false) also produces, takes the parent's edge and
            // clears its margins so that the chain continues without a gap.
            if (source.Image is null)
            {
                switch (direction)
                {
                    case Direction.Right:
                        source.SetPositionX(parent.Position.X + parent.MarginRight);
                        break;
                    case Direction.Left:
                        source.SetPositionX(parent.Position.X - parent.MarginLeft);
                        break;
                    case Direction.Down:
                        source.SetPositionY(parent.Position.Y + parent.MarginBottom);
                        break;
                    case Direction.Up:
                        source.SetPositionY(parent.Position.Y - parent.MarginTop);
                        break;
                }
                source.MarginLeft = 0;
                source.MarginRight = 0;
                source.MarginTop = 0;
                source.MarginBottom = 0;
                return source;
            }

            int x = source.Position.X;
            // A zero coordinate falls back to the parent's. Only the axis the direction does not
            // set keeps this value.
            if (x == 0) x = parent.Position.X;
            int y = source.Position.Y;
            if (y == 0) y = parent.Position.Y;
            switch (direction)
            {
                // parent.MarginRight should also be considered
                case Direction.Right: x = parent.Position.X + parent.MarginRight; source.HorizontalAlignment = HorizontalAlignment.Left; break;
                case Direction.Left: x = parent.Position.X - parent.MarginLeft; source.HorizontalAlignment = HorizontalAlignment.Right; break;
                case Direction.Down: y = parent.Position.Y + parent.MarginBottom; source.VerticalAlignment = VerticalAlignment.Top; break;
                case Direction.Up: y = parent.Position.Y - parent.MarginTop; source.VerticalAlignment = VerticalAlignment.Bottom; break;
            }

            source.Position = new Point(x, y);
            // The image is scaled inside Render, so the MovePosition call below measures the
            // scaled size.
            source = Render(source, ref host, isHostClone);

            switch (direction)
            {
                case Direction.Right: MovePositionRight(source); break;
                case Direction.Left: MovePositionLeft(source); break;
                case Direction.Down: MovePositionDown(source); break;
                case Direction.Up: MovePositionUp(source); break;
            }
            return source;
        }

        public static ImageElement RenderRightOf(this ImageElement source, ref Image host, GraphicElement parent, bool isHostClone = false) => RenderOf(source, ref host, parent, isHostClone, Direction.Right);

        public static ImageElement RenderLeftOf(this ImageElement source, ref Image host, GraphicElement parent, bool isHostClone = false) => RenderOf(source, ref host, parent, isHostClone, Direction.Left);

        public static ImageElement RenderUpOf(this ImageElement source, ref Image host, GraphicElement parent, bool isHostClone = false) => RenderOf(source, ref host, parent, isHostClone, Direction.Up);

        public static ImageElement RenderDownOf(this ImageElement source, ref Image host, GraphicElement parent, bool isHostClone = false) => RenderOf(source, ref host, parent, isHostClone, Direction.Down);

        /// <summary>
        /// The requested width is raised to the current width when it is smaller. For example, an
        /// image 200 wide asked for 150 is passed on with 200. The image
        /// RendererHelpers.TransformImageByWidth returns replaces the element's image.
        /// </summary>
        public static ImageElement ChangeWidth(this ImageElement source, int newWidth)
        {
            if (source.Image is null) return source;
            if (source.Image.Width > newWidth) newWidth = source.Image.Width;

            source.Image = RendererHelpers.TransformImageByWidth(source.Image, newWidth);
            return source;
        }

        /// <summary>
        /// Merges a template into the element. Coordinates are copied only when positive, and
        /// margins and padding only when non-zero, so a template cannot reset a value to 0.
        /// </summary>
        public static GraphicElement Update(this GraphicElement source, GraphicElement newElement)
        {
            int x = source.Position.X;
            int y = source.Position.Y;
            // For example, a template at (0, 40) keeps the element's X and sets Y to 40.
            if (newElement.Position.X > 0) x = newElement.Position.X;
            if (newElement.Position.Y > 0) y = newElement.Position.Y;
            source.Position = new Point(x, y);

            if (newElement.MarginLeft != 0) source.MarginLeft = newElement.MarginLeft;
            if (newElement.MarginRight != 0) source.MarginRight = newElement.MarginRight;
            if (newElement.MarginTop != 0) source.MarginTop = newElement.MarginTop;
            if (newElement.MarginBottom != 0) source.MarginBottom = newElement.MarginBottom;

            if (newElement.PaddingLeft != 0) source.PaddingLeft = newElement.PaddingLeft;
            if (newElement.PaddingRight != 0) source.PaddingRight = newElement.PaddingRight;
            if (newElement.PaddingTop != 0) source.PaddingTop = newElement.PaddingTop;
            if (newElement.PaddingBottom != 0) source.PaddingBottom = newElement.PaddingBottom;

            // A Color equal to default(Color) counts as unset and leaves the element's color as it
            // is.
            if (!newElement.Color.Equals(default(Color))) source.Color = newElement.Color;
            // GradientStops are always replaced by the template's value, whatever it holds.
            source.GradientStops = newElement.GradientStops;

            return source;
        }

        /// <summary>
        /// Returns the element untouched when isUpdate is false.
        /// </summary>
        public static GraphicElement UpdateIf(this GraphicElement source, bool isUpdate, GraphicElement newElement) => (isUpdate) ? source.Update(newElement) : source;

        public static TextElement Update(this TextElement source, TextElement newElement)
        {
            // The base Update runs on the same object, so the cast back to TextElement is the
            // original element.
            source = (TextElement)source.Update((GraphicElement)newElement);
            // Empty template text does not clear the element's text.
            if (!string.IsNullOrEmpty(newElement.Text)) source.Text = newElement.Text;
            if (newElement.Font is not null) source.Font = newElement.Font;
            // A copy of the template's TextOptions is taken, so later alignment changes by RenderOf
            // leave the template's options alone.
            if(newElement.TextOptions is not null) source.TextOptions = new TextOptions(newElement.TextOptions);
            return source;
        }

        public static TextElement UpdateIf(this TextElement source, bool isUpdate, TextElement newElement) => (isUpdate) ? source.Update(newElement) : source;

        public static ImageElement Update(this ImageElement source, ImageElement newElement)
        {
            // Position, margins, padding, color and gradient are merged first by the
            // GraphicElement overload.
            source = (ImageElement)source.Update((GraphicElement)newElement);
            // The old image is disposed before it is replaced by a copy of the template's image, so
            // the template and other elements updated from it keep theirs.
            if (newElement.Image is not null)
            {
                source.Image?.Dispose();
                source.Image = newElement.Image.CloneImage();
            }
            // Only positive sizes are copied. A ScaleWidth or ScaleHeight copied here is applied
            // at the next Render through ProcessScaling.
            if (newElement.DesiredHeight > 0) source.DesiredHeight = newElement.DesiredHeight;
            if (newElement.DesiredWidth > 0) source.DesiredWidth = newElement.DesiredWidth;
            if (newElement.ScaleWidth > 0) source.ScaleWidth = newElement.ScaleWidth;
            if (newElement.ScaleHeight > 0) source.ScaleHeight = newElement.ScaleHeight;
            
            return source;
        }

        public static ImageElement UpdateIf(this ImageElement source, bool isUpdate, ImageElement newElement) => (isUpdate) ? source.Update(newElement) : source;

        /// <summary>
        /// Nulling the text makes Render skip drawing and makes RenderOf collapse the element onto
        /// the parent's edge with zero margins.
        /// </summary>
        public static TextElement RenderIf(this TextElement source, bool isRender)
        {
            if (!isRender) source.Text = null;
            return source;
        }

        /// <summary>
        /// Nulling the image has the same effect for images: nothing is drawn, and RenderOf only
        /// passes the parent's edge on.
        /// </summary>
        public static ImageElement RenderIf(this ImageElement source, bool isRender)
        {
            if (!isRender) source.Image = null;
            return source;
        }

        /// <summary>
        /// Only Position changes here. The overloads below also set Center alignment so that the
        /// element is centered on that line.
        /// </summary>
        public static GraphicElement SetVerticalCenterOf(this GraphicElement source, Image host)
        {
            source.Position = new Point(source.Position.X, host.Height / 2);
            return source;
        }

        /// <summary>
        /// Integer division rounds down, so a host 101 high gives Y 50.
        /// </summary>
        public static TextElement SetVerticalCenterOf(this TextElement source, Image host)
        {
            // This changes the element's own TextOptions, which Render copies into the options it
            // draws with.
            source.TextOptions.VerticalAlignment = VerticalAlignment.Center;
            source.SetPositionY(host.Height / 2);
            return source;
        }

        public static ImageElement SetVerticalCenterOf(this ImageElement source, Image host)
        {
            // With Center alignment, Render subtracts half the image height from this Y.
            source.VerticalAlignment = VerticalAlignment.Center;
            source.SetPositionY(host.Height / 2);
            return source;
        }

        /// <summary>
        /// Sets X to half the host width and keeps Y.
        /// </summary>
        public static GraphicElement SetHorizontalCenterOf(this GraphicElement source, Image host)
        {
            source.Position = new Point(host.Width / 2, source.Position.Y);
            return source;
        }

        /// <summary>
        /// Center alignment adds no horizontal margin shift in Render, so the text is centered on
        /// half the host width.
        /// </summary>
        public static TextElement SetHorizontalCenterOf(this TextElement source, Image host)
        {
            source.TextOptions.HorizontalAlignment = HorizontalAlignment.Center;
            source.SetPositionX(host.Width / 2);
            return source;
        }

        /// <summary>
        /// Render subtracts half the image width, so the image is centered on half the host width.
        /// </summary>
        public static ImageElement SetHorizontalCenterOf(this ImageElement source, Image host)
        {
            source.HorizontalAlignment = HorizontalAlignment.Center;
            source.SetPositionX(host.Width / 2);
            return source;
        }

        /// <summary>
        /// Writing through the indexer overwrites existing keys instead of throwing on duplicates,
        /// so entries from newItems take precedence.
        /// </summary>
        public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> source, Dictionary<TKey, TValue> newItems)
        {
            foreach (KeyValuePair<TKey, TValue> item in newItems)
                source[item.Key] = item.Value;
        }

        /// <summary>
        /// Clone with a resize to the same size returns a new image, leaving the source usable and
        /// disposable on its own.
        /// </summary>
        public static Image CloneImage(this Image source) => source.Clone(x => x.Resize(source.Width, source.Height));

        /// <summary>
        /// When considerMargins is set, the margins count even when there is no image. For example,
        /// margins 4 and 6 with no image give 10.
        /// </summary>
        public static int GetWidth(this ImageElement source, bool considerMargins = false)
        {
            int amount = 0;
            if (considerMargins) amount += source.MarginLeft + source.MarginRight;
            if (source.Image is null) return amount;
            return amount + source.Image.Width;
        }

        /// <summary>
        /// Empty or null text adds no measured width, and margins are still counted when requested.
        /// </summary>
        public static int GetWidth(this TextElement source, bool considerMargins = false)
        {
            int amount = 0;
            if (considerMargins) amount += source.MarginLeft + source.MarginRight;
            if (string.IsNullOrEmpty(source.Text)) return amount;
            return amount + RendererHelpers.GetTextWidth(source);
        }

        /// <summary>
        /// Tints the image with the element's own Color and stores the image
        /// RendererHelpers.ColorizeImage returns in the element. blendPercentage and isClone are
        /// passed through unchanged.
        /// </summary>
        public static ImageElement Colorize(this ImageElement source, int blendPercentage = 100, bool isClone = false)
        {
            if (source.Image is null) return source;

            source.Image = RendererHelpers.ColorizeImage(source.Image, source.Color, blendPercentage, isClone);
            return source;
        }

        /// <summary>
        /// Returns the element untouched when isColorize is false.
        /// </summary>
        public static ImageElement ColorizeIf(this ImageElement source, bool isColorize, int blendPercentage = 100, bool isClone = false) => (!isColorize) ? source : source.Colorize(blendPercentage, isClone);

        /// <summary>
        /// Same as the overload above, but it uses the given color instead of the element's Color.
        /// </summary>
        public static ImageElement Colorize(this ImageElement source, Color color, int blendPercentage = 100, bool isClone = false)
        {
            if (source.Image is null) return source;

            source.Image = RendererHelpers.ColorizeImage(source.Image, color, blendPercentage, isClone);
            return source;
        }

        public static ImageElement ColorizeIf(this ImageElement source, bool isColorize, Color color, int blendPercentage = 100, bool isClone = false) => (!isColorize) ? source : source.Colorize(color, blendPercentage, isClone);

        /// <summary>
        /// The element is handed to RendererHelpers.ColorizeTextRating together with the DataValue,
        /// and whatever that call returns is passed back.
        /// </summary>
        public static TextElement Colorize(this TextElement source, DataValue dataValue)
        {
            source = RendererHelpers.ColorizeTextRating(source, dataValue);
            return source;
        }

        /// <summary>
        /// ColorizeIf and ColorizeAsRatingIf both call ColorizeTextRating when isColorize is true
        /// and otherwise return the element unchanged.
        /// </summary>
        public static TextElement ColorizeIf(this TextElement source, DataValue dataValue, bool isColorize)
        {
            if (isColorize) source = RendererHelpers.ColorizeTextRating(source, dataValue);
            return source;
        }

        public static TextElement ColorizeAsRatingIf(this TextElement source, DataValue dataValue, bool isColorize)
        {
            if (isColorize) source = RendererHelpers.ColorizeTextRating(source, dataValue);
            return source;
        }

        /// <summary>
        /// Replaces the text with the result of RendererHelpers.CompressText for the element's font
        /// and maxWidth. Null or empty text is skipped.
        /// </summary>
        public static TextElement Compress(this TextElement source, int maxWidth)
        {
            if (string.IsNullOrEmpty(source.Text)) return source;

            source.Text = RendererHelpers.CompressText(source.Text, source.Font, maxWidth);
            return source;
        }

        /// <summary>
        /// True only for the color built by Color.FromRgb(0, 0, 0), which is opaque black.
        /// </summary>
        public static bool IsDefault(this Color source) => source.Equals(Color.FromRgb(0, 0, 0));
    }
}
