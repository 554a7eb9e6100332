namespace Cylevo.Sys.Utilities
{
	using System;
	using System.Drawing;

	/// <summary>
	/// Defines a text wrapping calculator.
	/// 
	/// The Calculator computes optimal wrap width, so text block grouped by this wrap
	/// gets aspect ratio which is close to DesiredAspectRatio property. The aspect ratio
	/// of text block is equal to containing rectangle height/width pratio.
	/// 
	/// In addition the calculator tries to minimize a layout containing rectangle area,
	/// which is reasonable to achive a good looking multiline text.
	/// </summary>
	public class TextWrapCalculator
	{
		private const float BIG_SIZE = 1000000;
		private const double ASPECT_RATIO_DELTA_PENALTY = 1;
		private const double AREA_INFLATION_PENALTY = 1.5;

		/// <summary>
		/// Minimum string length, after reaching that length wrapping stops.
		/// Set too zero to enable wrapping for a single word text.
		/// </summary>
		public Int32 MinLength {get; set;} = 10;

		/// <summary>
		/// Maximum string length to cut without wrapping.
		/// </summary>
		public Int32 MaxLength {get; set;} = 100;

		/// <summary>
		/// Minimum number of characters remaining in a first piece
		/// of cutted words.
		/// </summary>
		public Int32 MinWordHeadToClip {get; set;} = 10;

		/// <summary>
		/// Desired aspect ratio of a multiline text block.
		/// 
		/// Aspect ration is a height to width ratio of blocks layout
		/// containing rectangle.
		/// </summary>
		public Double DesiredAspectRatio {get; set;} = 0.75;

		/// <summary>
		/// A string, appended to a text, when text is clipped.
		/// 
		/// Ellipsis is a character observed by a user to tell him
		/// that the text continues.
		/// </summary>
		public String Ellipsis {get; set;} = " ...";

		/// <summary>
		/// Clips a text tail without wrapping.
		/// </summary>
		public String ClipTextTail(String text)
		{
			// Lengths are compared after trimming, so surrounding whitespace never counts toward
			// MaxLength.
			text = text.Trim();

			// Short enough? Yep, return without any changes!
			if(text.Length <= MaxLength)
				return text;

			// Length of clipped text, to which characters are counted
			Int32 clippedLength = MaxLength - Ellipsis.Length - 1;

			// Minimum breaking position for greedy algorithm
			Int32 minBreak = clippedLength - MinWordHeadToClip;
			Int32 i = clippedLength;

			// Automatically limit breaking position to inside of string
			if(minBreak < 0)
				minBreak = 0;

			// They are so sad, they can't brake out 
			if(i < 0)
				return Ellipsis.TrimStart();

			// Skip symbols, until we find a lazy one
			while(i > minBreak && text[i] != ' ')
				--i;

			// He is sooooo lazeeeee, he didn't find lazy ones even in MinWordHeadToClip characters long word piece!
			// Cut forcefully, cut painfully, singly!
			if(!(i > minBreak && text[i] == ' '))
				i = clippedLength;

			// Minds are so lazy, they drop until the end!
			while(i > 0 && text[i] == ' ')
				--i;

			// Now substring and Ellipsis are BFFs!
			return text.Substring(0, i + 1) + Ellipsis;
		}

		public SizeF CalculateTextLayout(String text, Graphics graphics, Font font) =>
			CalculateTextLayout(text, (txt, width) => graphics.MeasureString(txt, font, new SizeF(width, BIG_SIZE)));
		public SizeF CalculateTextLayout(String text, TextPathBuilder textPathBuilder) =>
			CalculateTextLayout(text, (txt, width) => textPathBuilder.Measure(txt, new SizeF(width, BIG_SIZE)));

		public SizeF CalculateTextLayout(String text, Func<String, float, SizeF> measureFunc)
		{
			// Every candidate is measured with the same function, so the sizes and penalties are
			// comparable.
			SizeF singleLineSizeF = measureFunc(text, BIG_SIZE);

			// Short enough to skip wrapping? Yep, return calculated size!
			if(text.Length <= MinLength)
				return singleLineSizeF;

			// Count words in the string
			Int32 numWords = _CountWords(text);

			// Single or no words? skip wrapping
			if(numWords < 2)
				return singleLineSizeF;

			// Width of text without spaces
			Double textWidthWithoutSpaces = measureFunc(text.Replace(' ', '\n'), BIG_SIZE).Width;

			// Calculate fitness for a single line of text
			Double bestPenalty = _CalcPenalty(singleLineSizeF, singleLineSizeF);
			SizeF bestSizeF = singleLineSizeF;

			// All computation is based on a pixel algorithms
			Double left = singleLineSizeF.Width;
			// For each line count i, a binary search finds the narrowest width that still gives at
			// most i lines. Each such layout is then scored.
			for(Int32 i = 2; i <= numWords; ++i)
			{
				// Calculate wrapping amount and height by left boundary

				// Initial approximation: avarage line width
				Double right = Math.Max(singleLineSizeF.Width / i, textWidthWithoutSpaces);
				SizeF sizeF;
				// Both boundaries narrow until they are within 1 unit. left keeps the last width
				// that rounded to at most i lines.
				while(left - right > 1)
				{
					Double mid = (right + left) * 0.5;
					sizeF = measureFunc(text, (float)mid);

					if(Math.Round(sizeF.Height / singleLineSizeF.Height) > i)
						right = mid;
					else
						left = mid;
				}

				// We are close enough
				sizeF = measureFunc(text, (float) left);
				Double penalty = _CalcPenalty(sizeF, singleLineSizeF);

				if(penalty < bestPenalty)
				{
					bestPenalty = penalty;
					bestSizeF = sizeF;
				}
			}

			return bestSizeF;
		}

		// Calculate overal fitness for particular layout
		private Double _CalcPenalty(SizeF size, SizeF singleLineSize)
		{
			// The area ratio against the single-line layout is 1 for one line. For example, 1.2
			// adds 0.2 * 1.5 = 0.3 to the penalty.
			Double areaInflation = (size.Width * size.Height) / (singleLineSize.Width * singleLineSize.Height);

			// Aspect here is height over width. For example, 30 high by 60 wide gives 0.5, which
			// is 0.25 away from the default of 0.75.
			return Math.Abs((Double)size.Height / (Double)size.Width - DesiredAspectRatio) * ASPECT_RATIO_DELTA_PENALTY +
					(areaInflation - 1) * AREA_INFLATION_PENALTY;
		}

		/// <summary>
		/// Counts runs of characters separated by spaces or newlines. Repeated separators never
		/// produce empty words.
		/// </summary>
		private Int32 _CountWords(String text)
		{
			// Calculate number of words
			Int32 numWords = 0;
			Int32 i = 0;
			while(i < text.Length)
			{
				// Avoid zero-length words
				if(text[i] == ' ' || text[i] == '\n')
				{
					++i;
				}
				else
				{
					++numWords;

					// Scan to the end of the word
					while(++i < text.Length && text[i] != ' ' && text[i] != '\n');
				}
			}

			return numWords;
		}
	}
}
