using LorreNor.Common;
using LorreNor.Shapes;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorreNor.Document
{
    /// <summary>
    /// Chooses a default item based on which choice is the most similar to the others.
    /// </summary>
    public static class DefaultItemChooser
    {
        #region Interface
        /// <summary>
        /// Chooses a default bubble to use as a base for a new bubble.
        /// </summary>
        /// <param name="bubbles">The other bubbles to compare to.</param>
        /// <returns>The bubble out of the set that is the most similar to all the others.</returns>
        public static Bubble ChooseDefaultBubble(IReadOnlyCollection<Bubble> bubbles)
        {
            Bubble[] array = bubbles.ToArray();
            Array.Reverse(array);
            // The array is reversed so that popping yields the bubbles in the collection's
            // original order.
            Stack<Bubble> stack = new Stack<Bubble>(array);

            Bubble resultBubble = new Bubble();
            float[] bestScores = new float[8];
            ChooseBubbleHelper(stack, array, ref bestScores, resultBubble);

            return resultBubble;
        }
        /// <summary>
        /// Chooses a default connection to use as a base for a new connection.
        /// </summary>
        /// <param name="connections">The other connections to compare to.</param>
        /// <returns>The connection out of the set that is the most similar to all the others.</returns>
        public static Connection ChooseDefaultConnection(IReadOnlyCollection<Connection> connections)
        {
            Connection[] array = connections.ToArray();
            Array.Reverse(array);
            Stack<Connection> stack = new Stack<Connection>(array);

            Connection resultConnection = new Connection();
            float[] bestScores = new float[3];
            ChooseConnectionHelper(stack, array, ref bestScores, resultConnection);

            return resultConnection;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Chooses a default bubble to use as a base for a new bubble.
        /// </summary>
        /// <param name="stack">A stack of bubbles.</param>
        /// <param name="bubbles">The other bubbles to compare to.</param>
        /// <param name="bestScores">The best scores yet found.</param>
        /// <param name="output">The result.</param>
        private static void ChooseBubbleHelper(Stack<Bubble> stack, Bubble[] bubbles, ref float[] bestScores, Bubble output)
        {
            if (stack.Count == 0)
            {
                // Reset the scores
                bestScores = new float[8];
                return;
            }

            Bubble current = stack.Pop();
            var sim = Similarity(current, bubbles);

            ChooseBubbleHelper(stack, bubbles, ref bestScores, output);

            if (sim[0] > bestScores[0])
            {
                // The shape is cloned so the new bubble does not share geometry with an existing
                // one.
                output.Shape = current.Shape.Clone() as Shape;
                bestScores[0] = sim[0];
            }

            if (sim[1] > bestScores[1])
            {
                output.BorderStyle = current.BorderStyle;
                bestScores[1] = sim[1];
            }

            if (sim[2] > bestScores[2])
            {
                output.BorderColor = current.BorderColor;
                bestScores[2] = sim[2];
            }

            if (sim[3] > bestScores[3])
            {
                output.BorderThickness = current.BorderThickness;
                bestScores[3] = sim[3];
            }

            if (sim[4] > bestScores[4])
            {
                output.FillStyle = current.FillStyle;
                bestScores[4] = sim[4];
            }

            if (sim[5] > bestScores[5])
            {
                output.FillColor = current.FillColor;
                bestScores[5] = sim[5];
            }

            if (sim[6] > bestScores[6])
            {
                // When MainPaint exists, temp is that same paint object and is changed in place
                // before being reapplied over the whole text.
                var temp = output.Text.MainPaint ?? new SKPaintSavable() { IsAntialias = true };
                temp.TextSize = current.Text.MainPaint.TextSize;
                output.Text.FormatCharRange(0, output.Text.TextLength, temp);

                bestScores[6] = sim[6];
            }

            if (sim[7] > bestScores[7])
            {
                var temp = output.Text.MainPaint ?? new SKPaintSavable() { IsAntialias = true };
                temp.Typeface = SKTypeface.FromFamilyName(current.Text.MainPaint.Typeface.FamilyName);
                output.Text.FormatCharRange(0, output.Text.TextLength, temp);

                bestScores[7] = sim[7];
            }
        }
        /// <summary>
        /// Chooses a default connection to use as a base for a new connection.
        /// </summary>
        /// <param name="stack">A stack of connections.</param>
        /// <param name="connections">The other connections to compare to.</param>
        /// <param name="bestScores">The best scores yet found.</param>
        /// <param name="output">The result.</param>
        private static void ChooseConnectionHelper(Stack<Connection> stack, Connection[] connections, ref float[] bestScores, Connection output)
        {
            if (stack.Count == 0)
            {
                // Reset the scores
                bestScores = new float[3];
                return;
            }

            Connection current = stack.Pop();
            var sim = Similarity(current, connections);

            ChooseConnectionHelper(stack, connections, ref bestScores, output);

            if (sim[0] > bestScores[0])
            {
                output.LineColor = current.LineColor;
                bestScores[0] = sim[0];
            }

            if (sim[1] > bestScores[1])
            {
                output.ConnectionStyle = current.ConnectionStyle.Clone() as IConnectionStyle;
                bestScores[1] = sim[1];
            }

            if (sim[2] > bestScores[2])
            {
                output.LineThickness = current.LineThickness;
                bestScores[2] = sim[2];
            }
        }

        #endregion

        #region Similarity
        /// <summary>
        /// Returns the similarity between a bubble and a collection of other bubbles.
        /// </summary>
        /// <param name="bubble">The bubble to use as a base.</param>
        /// <param name="bubbles">The other bubbles to compare to.</param>
        /// <returns>An array of the similarity between the original bubble and the set of others.</returns>
        private static float[] Similarity(Bubble bubble, Bubble[] bubbles)
        {
            float[] result = new float[8];

            foreach (Bubble b in bubbles)
            {
                result[0] += b.Shape.Name == bubble.Shape.Name ? 1 : 0;
                result[1] += b.BorderStyle == bubble.BorderStyle ? 1 : 0;
                result[2] += Similarity(b.BorderColor, bubble.BorderColor);
                result[3] += Similarity(b.BorderThickness, bubble.BorderThickness);
                result[4] += b.FillStyle == bubble.FillStyle ? 1 : 0;
                result[5] += Similarity(b.FillColor, bubble.FillColor);
                result[6] += Similarity(b.Text.MainPaint.TextSize, bubble.Text.MainPaint.TextSize);
                // A missing typeface counts as no match rather than throwing.
                if (b.Text.MainPaint.Typeface == null || bubble.Text.MainPaint.Typeface == null)
                {
                    result[7] += 0f;
                }
                else
                {
                    result[7] += b.Text.MainPaint.Typeface.FamilyName == bubble.Text.MainPaint.Typeface.FamilyName ? 1 : 0;
                }

            }

            for (int i = 0; i < result.Length; i++)
            {
                result[i] /= bubbles.Length;
            }

            return result;
        }
        /// <summary>
        /// Returns the similarity between a connection and a collection of other connections.
        /// </summary>
        /// <param name="connection">The connection to use as a base.</param>
        /// <param name="connections">The other connections to compare to.</param>
        /// <returns>An array of the similarity between the original connection and the set of others.</returns>
        private static float[] Similarity(Connection connection, Connection[] connections)
        {
            float[] result = new float[3];

            foreach (var b in connections)
            {
                result[0] += Similarity(b.LineColor, connection.LineColor);
                result[1] += b.ConnectionStyle.GetType() == connection.ConnectionStyle.GetType() ? 1 : 0;
                result[2] += Similarity(b.LineThickness, connection.LineThickness);

            }

            for (int i = 0; i < result.Length; i++)
            {
                result[i] /= connections.Length;
            }

            return result;
        }
        #endregion

        #region Helper

        /// <summary>
        /// Returns the similarity of two floats.
        /// </summary>
        /// <param name="a">First float.</param>
        /// <param name="b">Second float.</param>
        /// <returns>The similarity of the two floats.</returns>
        private static float Similarity(float a, float b)
        {
            // Linear falloff over 1000 units: thicknesses 5 and 4 score 0.999. The score only
            // reaches 0 at a difference of 1000.
            return (1000 - Abs(a - b)) / 1000;
        }
        /// <summary>
        /// Returns the similarity of two colors.
        /// </summary>
        /// <param name="a">First color.</param>
        /// <param name="b">Second color.</param>
        /// <returns>The similarity of the two colors.</returns>
        private static float Similarity(SKColor a, SKColor b)
        {
            // Each channel difference is normalised to 0–1 and the three are averaged: (255, 0, 0)
            // against black scores 1 - 1/3 ≈ 0.667. Alpha is ignored.
            return 1 - ((Abs(a.Red - b.Red) / 255 + Abs(a.Green - b.Green) / 255 + Abs(a.Blue - b.Blue) / 255) / 3);
        }
        /// <summary>
        /// Returns the absolute value of a number.
        /// </summary>
        /// <returns>The absolute value.</returns>
        private static float Abs(float num)
        {
            return Math.Abs(num);
        }
        #endregion
    }
}
