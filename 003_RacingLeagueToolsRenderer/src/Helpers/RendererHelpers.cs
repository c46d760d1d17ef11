using System.Numerics;
using System.Security.Cryptography;
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer.Helpers;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace RacingLeagueTools.Renderer.Helpers
{
	/// <summary>
	/// Static helpers shared by renderers for measuring text, reshaping and tinting images, and
	/// colouring rating values.
	/// </summary>
	public static class RendererHelpers
	{
		/// <summary>
		/// Получает ширину текста (не учитывая перевод строк) по базовому шрифту
		/// </summary>
		/// <param name="txt"></param>
		/// <param name="font"></param>
		/// <returns></returns>
		public static int GetTextWidth(this string txt, Font font)
		{
			if (string.IsNullOrEmpty(txt))
				return 0;
			// Width is rounded to the nearest whole pixel; line breaks are not treated specially,
			// so measure one line at a time.
			return Convert.ToInt32(TextMeasurer.Measure(txt, new TextOptions(font)).Width);
		}

		/// <summary>
		/// Получает ширину строки текста (не учитывая перевод строк)
		/// </summary>
		/// <param name="txtLElement">Элемент строки текста</param>
		/// <returns></returns>
		public static int GetTextWidth(TextElement txtLElement)
		{
			return GetTextWidth(txtLElement.Text, txtLElement.Font);
		}

		/// <summary>
		/// Получает высоту текста (не учитывая перевод строк) по базовому шрифту
		/// </summary>
		/// <param name="txt"></param>
		/// <param name="font"></param>
		/// <returns></returns>
		public static int GetTextHeight(string txt, Font font)
		{
			if (string.IsNullOrEmpty(txt))
				return 0;
			return Convert.ToInt32(TextMeasurer.Measure(txt, new TextOptions(font)).Height);
		}

		/// <summary>
		/// Получает высоту строки текста (не учитывая перевод строк)
		/// </summary>
		/// <param name="txtLElement">Элемент строки текста</param>
		/// <returns></returns>
		public static int GetTextHeight(this TextElement txtLElement, bool isConsiderTextOptions = false)
		{
			// Only the text options copied below affect this measurement; others on the element
			// are ignored.
			if (isConsiderTextOptions)
			{
				if (string.IsNullOrEmpty(txtLElement.Text))
					return 0;
				return Convert.ToInt32(
					TextMeasurer.Measure(txtLElement.Text, new TextOptions(txtLElement.Font)
					{
						LineSpacing = txtLElement.TextOptions.LineSpacing,
						Dpi = txtLElement.TextOptions.Dpi,
						KerningMode = txtLElement.TextOptions.KerningMode,
						WrappingLength = txtLElement.TextOptions.WrappingLength,
						HorizontalAlignment = txtLElement.TextOptions.HorizontalAlignment,
						VerticalAlignment = txtLElement.TextOptions.VerticalAlignment
					}).Height);
			}
			else
			{
				return GetTextHeight(txtLElement.Text, txtLElement.Font);
			}
		}

		/// <summary>
		/// Увеличивает или уменьшает горизонтальный размер изображения с сохранением центральной части и растягиванием (сжатием) краёв - пока только горизонтально
		/// </summary>
		/// <param name="imgSource">Изначальное изображения для трансформации</param>
		/// <param name="newWidth">Новая ширина</param>
		/// <returns>Трансформированное изображение</returns>
		public static Image TransformImageByWidth(this Image imgSource, int newWidth)
		{
			// Получим части изображения
			using var imgLeft = imgSource.Clone(x => x.Crop(new Rectangle(0, 0, newWidth / 2, imgSource.Height)));
			// Both halves are newWidth / 2 wide, so for an odd width the last column stays
			// transparent; e.g. 101 gives two 50-pixel halves.
			using var imgRight = imgSource.Clone(x => x.Crop(new Rectangle(imgSource.Width - newWidth / 2, 0, newWidth / 2, imgSource.Height)));

			// The source image is disposed here, so callers must use only the returned image
			// afterwards.
			imgSource.Dispose();
			imgSource = new Image<Rgba32>(newWidth, imgLeft.Height);

			imgSource.Mutate(x => x
				.DrawImage(imgLeft, new Point(0, 0), 1)
				.DrawImage(imgRight, new Point(imgLeft.Width, 0), 1)
			);

			return imgSource;
		}

		/// <summary>
		/// Colorize image
		/// </summary>
		/// <param name="imgSource">Изначальное изображения для трансформации</param>
		/// <param name="color">Цвет окрашивания</param>
		/// <returns>Трансформированное изображение</returns>
		public static Image ColorizeImage(this Image imgSource, Color color, int blendPercentage = 100, bool isClone = false)
		{
			if (isClone)
			{
				// SrcAtop keeps the original alpha, so only non-transparent pixels are tinted; the
				// percentage is scaled to 0-1.
				return imgSource.Clone(x => x.Fill(new DrawingOptions() { GraphicsOptions = new GraphicsOptions() { AlphaCompositionMode = PixelAlphaCompositionMode.SrcAtop, ColorBlendingMode = PixelColorBlendingMode.Screen, BlendPercentage = blendPercentage / 100f } }, color));
			}
			else
			{
				imgSource.Mutate(x => x.Fill(new DrawingOptions() { GraphicsOptions = new GraphicsOptions() { AlphaCompositionMode = PixelAlphaCompositionMode.SrcAtop, ColorBlendingMode = PixelColorBlendingMode.Screen, BlendPercentage = blendPercentage / 100f } }, color));
				// Without isClone the passed image itself is changed and returned.
				return imgSource;
			}
		}

		/// <summary>
		/// Compress text if it exceeds the width
		/// </summary>
		/// <param name="txt"></param>
		/// <param name="font"></param>
		/// <param name="maxWidth"></param>
		/// <returns></returns>
		public static string CompressText(string txt, Font font, int maxWidth)
		{
			// удалим ненужное
			txt = txt?.Trim() ?? string.Empty;
			// The loop measures this candidate, so each pass checks the text cut on the previous
			// pass.
			string text = txt;

			// мы будем сжимать текст константным образом
			for (int i = txt.Length - 1; i >= 5; i--)
			{
				// The candidate is re-measured on every pass, so long text costs one measurement
				// per removed character.
				int currectWidth = GetTextWidth(text, font);

				// Cuts keep at least five characters before the ellipsis; if that still does not
				// fit, the five-character form is returned anyway.
				if (currectWidth > maxWidth)
				{
					// текст длинный, починим
					text = txt.Substring(0, i).Trim() + "...";
				}
				else
				{
					// это значит наш текст влез, отдаем его и выходим
					if (i == txt.Length - 1)
						// текст изначально не превышал размер, отдаем как есть!
						return txt;
					else
						// отдаем сжатый текст
						return text;
				}
			}

			// сюда мы не должны попасть никогда, но этот return для порядка нужен
			return text;
		}

		/// <summary>
		/// Раскрашивает текст в соответствии с его логикой - от негативного до позитивного
		/// </summary>
		/// <param name="txtSource">Текст-источник, который мы раскрашиваем</param>
		/// <param name="dataValue">Значение с уровнем от 0 до 1, 0.5 - стандартный цвет. От 0 до 0.5 - тёмносиний-синий-зелёный-чёрный, от 0.5 до 0.8 - чёрный-жёлтый-белый, от 0.8 до 1 - белый-розовый-фиолетовый</param>
		/// <returns>Раскрашенный элемент текста</returns>
		public static TextElement ColorizeTextRating(TextElement txtSource, DataValue dataValue)
		{
			// если это не оценка- пропускаем
			if (dataValue.LogicalType != DataValueType.Rating)
				return txtSource;

			// если был задан градиент, то используем его, а не эту логику
			if (txtSource.GradientStops != null && txtSource.GradientStops.Count > 1)
				return ColorizeTextRatingByGradient(txtSource, dataValue);

			// determine color
			Rgba32 pixel = txtSource.Color.ToPixel<Rgba32>();
			// Channels are bytes; the additions and subtractions below stop at 255 and 0.
			byte r = pixel.R;
			byte g = pixel.G;
			byte b = pixel.B;
			byte a = pixel.A;
			// Exactly 0.5 leaves the colour unchanged; every other level shifts it.
			float level = dataValue.Level;

			// if level eq 0.5 - color not need changes
			if (level.Equals(0.5f))
				return txtSource;

			// check limits
			if (level < 0f) level = 0f;
			// Levels below 0.2 are raised to 0.2, so the low branch shifts red by at most 66 and
			// green and blue by 60.
			if (level > 1f) level = 1f;

			// level may not be lower than 0.2f
			if (level < 0.2f)
				level = 0.2f;

			// Below 0.5 the shift grows toward 0.2; e.g. level 0.35 gives factor 0.3, red +33,
			// green and blue -30.
			if (level < 0.5f)
			{
				// тёмносиний-синий-зелёный-чёрный
				// синий - "+" красный и "+" зелёный, "-" синий
				// зелёный - "+" зелёный, "-" красный и "-" синий
				// чёрный - "-" красный и "-" зелёный и "+" синий

				// диапазон 0.0-0.5
				float level1 = (0.5f - level) * 2f;

				// красный
				byte red = Convert.ToByte(Math.Round(level1 * 110f));
				// зелёный
				byte green = Convert.ToByte(Math.Round(level1 * 100f));

				r = (byte)Math.Min(r + red, 255);
				g = (byte)Math.Max(g - green, 0);
				b = (byte)Math.Max(b - green, 0);

				txtSource.Color = Color.FromRgba(r, g, b, a);

				return txtSource;
			}

			// From 0.5 to 0.8 the factor runs 0 to 1; e.g. 0.65 gives 0.5, green +65, red and blue
			// -35.
			if (level < 0.8f)
			{
				// чёрный-жёлтый-белый
				// жёлтый - "+" красный и "+" зелёный, "-" синий
				// белый - "+" зелёный и "+" красный и "+" синий

				// диапазон 0.5-0.8
				double level1 = (level - 0.5) * (1f / (0.8f - 0.5f));

				// красный
				byte red = Convert.ToByte(Math.Round(level1 * 130d));
				// зелёный
				byte green = Convert.ToByte(Math.Round(level1 * 70d));

				r = (byte)Math.Max(r - green, 0);
				g = (byte)Math.Min(g + red, 255);
				b = (byte)Math.Max(b - green, 0);

				txtSource.Color = Color.FromRgba(r, g, b, a);

				return txtSource;
			}

			{
				// белый-розовый-фиолетовый
				// розовый - "-" зелёный, "+" синий и "+" красный
				// пурпурный - "-" зелёный и "+" синий и "-" красный

				// диапазон 0.8-1.0
				float level1 = (level - 0.8f) * (1f / (1f - 0.8f));

				// синий
				byte blue = Convert.ToByte(Math.Round(level1 * 70f));

				// From 0.8 upward the base colour is discarded; red and blue run 180 to 250, green
				// stays 80.
				r = Convert.ToByte(180 + blue);
				g = 80;
				b = Convert.ToByte(180 + blue);

				txtSource.Color = Color.FromRgba(r, g, b, a);

				return txtSource;
			}
		}

		/// <summary>
		/// Раскрашивает текст в соответствии с его логикой - от негативного до позитивного
		/// </summary>
		/// <param name="txtSource">Текст-источник, который мы раскрашиваем</param>
		/// <param name="dataValue">Значение с уровнем от 0 до 1, цвет берётся из градиента текста</param>
		/// <returns>Раскрашенный элемент текста</returns>
		public static TextElement ColorizeTextRatingByGradient(TextElement txtSource, DataValue dataValue)
		{
			// Sorting builds a new list, but the offset changes below still affect the element's
			// own stop objects.
			var gradientStops = txtSource.GradientStops;

			// для расчётов нам нужны от двух и более значений
			if (gradientStops == null || gradientStops.Count < 2)
				return txtSource;

			// управдяем изначальными значениями
			gradientStops = gradientStops.OrderBy(g => g.Offset).ToList();
			// The first and last stops are pinned to 0 and 100, so every level from 0 to 1 falls
			// inside a range.
			if (gradientStops[0].Offset != 0)
				gradientStops[0].Offset = 0;
			if (gradientStops.Last().Offset != 100)
				gradientStops.Last().Offset = 100;

			double longPart = 0;
			float level = dataValue.Level;
			// check limits
			if (level > 1f) level = 1f;
			int i = 1;

			// найдём диапазон цветов в который попадает нужный нам оффсет
			for (; i < gradientStops.Count; i++)
			{
				// Offsets are percentages; dividing by 100 puts them on the same 0-1 scale as the
				// level.
				longPart = gradientStops[i].Offset / 100d;

				// The first stop at or past the level closes the range; the last stop, pinned to
				// 100, closes it for any level up to 1.
				if (longPart >= level)
					break;
			}

			var colorBegin = gradientStops[i - 1].Color;
			var colorEnd = gradientStops[i].Color;

			float offsetBegin = (float)gradientStops[i - 1].Offset / 100;
			float offsetEnd = (float)gradientStops[i].Offset / 100;
			// The level is clamped to the chosen range when each channel is computed.
			float offsetValue = level;

			// применим к тексту расчитанный цвет
			txtSource.Color = GetInterpolatedColor(colorBegin, colorEnd, offsetBegin, offsetEnd, offsetValue);

			return txtSource;
		}

		#region Color Functions

		/// <summary>
		/// Рассчитывает интерполированный цвет между двумя цветами с учётом смещения
		/// </summary>
		/// <param name="colorBegin">Цвет начала диапазона</param>
		/// <param name="colorEnd">Цвет конца диапазона</param>
		/// <param name="offsetBegin">Смещение начала диапазона 0-1</param>
		/// <param name="offsetEnd">Смещение конца диапазона 0-1</param>
		/// <param name="offsetValue">Смещение значения, которое необходимо раскрасить 0-1</param>
		/// <returns></returns>
		private static Color GetInterpolatedColor(Color colorBegin, Color colorEnd, float offsetBegin, float offsetEnd, float offsetValue)
		{
			// Only RGB is interpolated; the result is always fully opaque.
			var rgbaBegin = colorBegin.ToPixel<Rgba32>();
			var rgbaEnd = colorEnd.ToPixel<Rgba32>();

			// получим отдельные компоненты цвета
			byte r = GetInterpolatedValue(rgbaBegin.R, rgbaEnd.R, offsetBegin, offsetEnd, offsetValue);
			byte g = GetInterpolatedValue(rgbaBegin.G, rgbaEnd.G, offsetBegin, offsetEnd, offsetValue);
			byte b = GetInterpolatedValue(rgbaBegin.B, rgbaEnd.B, offsetBegin, offsetEnd, offsetValue);

			// сформируем новый цвет
			Color newColor = new Color(new Rgba32(r, g, b));

			return newColor;
		}

		/// <summary>
		/// Рассчитывает интерполированное значение между двумя значениями с учётом смещения
		/// </summary>
		/// <param name="valueBegin">Значение начала диапазона 0-255</param>
		/// <param name="valueEnd">Значение конца диапазона 0-255</param>
		/// <param name="offsetBegin">Смещение начала диапазона 0-1</param>
		/// <param name="offsetEnd">Смещение конца диапазона 0-1</param>
		/// <param name="offsetValue">Смещение значения, которое необходимо раскрасить 0-1</param>
		/// <returns>Итоговое значение</returns>
		private static byte GetInterpolatedValue(byte valueBegin, byte valueEnd, float offsetBegin, float offsetEnd, float offsetValue)
		{
			// Clamping keeps the value between the two channel ends, so the byte conversion cannot
			// overflow.
			if (offsetValue < offsetBegin) offsetValue = offsetBegin;
			if (offsetValue > offsetEnd) offsetValue = offsetEnd;

			// проверим интервал
			if (offsetEnd - offsetBegin < 0.00000001) return valueBegin;

			// избавимся от диапазонов не влияющих на вычисление
			double kofLocalOffset = 100d / (offsetEnd - offsetBegin);
			// Position within the range on a 0-100 scale; e.g. begin 0.2, end 0.6, value 0.3 gives
			// 25.
			double localOffsetValue = (offsetValue - offsetBegin) * kofLocalOffset;

			// позаботимся о наиболее вероятных случаях
			if (valueBegin > valueEnd)
			{
				// swap values
				byte value = valueBegin;
				// After swapping, the position is mirrored so the result still runs from the begin
				// value to the end value.
				valueBegin = valueEnd;
				valueEnd = value;

				// recalculate offset
				localOffsetValue = 100 - localOffsetValue;
			}
			else if (valueBegin == valueEnd)
				return valueBegin;

			// определимся с каким знаком работать
			float kof = (valueEnd - valueBegin) / 100f;

			// изменим положительное значение на нужное
			return Convert.ToByte(Math.Round(((kof * localOffsetValue) + (valueBegin))));
		}

		#endregion
	}
}
