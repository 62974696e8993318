using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

namespace Dratavo.FenlaLia.Shared
{
    public class TextMeasurer
    {
        #region GetEstimatedHeight

        /// <summary>
        /// -1 marks "not yet measured"; the first call measures once and caches for the process,
        /// and it must run on a WPF UI thread because it creates a TextBlock.
        /// </summary>
        private static double _singleRowHeight = -1;
        private static double _characterWidth = -1;

        public static double GetEstimatedHeight(string text, double width)
        {
            TextMeasurer.CalculateCharacterSize();

            double result = 0;
            int index = 0;
            // E.g. width 200 with a 7-unit character gives 28 - 5 = 23 characters per row; the
            // clamp below keeps at least 1 so the division never hits zero.
            int charactersInRow = (int)(width / _characterWidth) - 5; // Magic padding
            charactersInRow = Math.Max(1, charactersInRow);
            // Empty text yields 0.
            while (index < text.Length)
            {
                // Search for next newline
                int newLine = text.IndexOf('\n', index);
                if (newLine < 0)
                    newLine = text.Length;

                // Calculate how many lines this chunk will positively use
                int chunkLength = Math.Max(1, newLine - index);
                index = newLine + 1; // +1 to skip the newline character
                // E.g. a 50-character chunk at 23 per row takes Ceiling(2.17) = 3 rows.
                result += _singleRowHeight * Math.Ceiling(chunkLength / (double)charactersInRow);
            }

            return result;
        }

        private static void CalculateCharacterSize()
        {
            if (_singleRowHeight >= 0)
                return;

            var s = new StringBuilder();
            for (char c = 'a'; c <= 'z'; c++)
            {
                s.Append(c);
            }
            s.Append(":;,.<>/?\\|{}[]");
            for (char c = 'A'; c <= 'Z'; c++)
            {
                s.Append(c);
            }

            var tb = new System.Windows.Controls.TextBlock();
            tb.Text = s.ToString();
            tb.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            _singleRowHeight = tb.DesiredSize.Height; // The sample text holds no newline, so it fills a single line
            _characterWidth = tb.DesiredSize.Width / s.Length; // s.Length is the amount of characters used
        }

		#endregion
	}
}
