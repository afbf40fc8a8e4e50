/*
 * Builds six sample points with a band reaching 10 above and 5 below each middle value. It draws
 * them as a fuzzy prediction-interval band inside a gray-framed plot area on a white 400x300
 * bitmap, then saves that bitmap as a PNG to the path in the first argument.
 */
using System.Drawing;
using System.Drawing.Imaging;
using LorleFen.Ppcm.Graphics;

namespace LorleFen.Ppcm.Graphics.Example {
	/// <summary>
	/// Draws a sample prediction-interval band onto a bitmap and saves it as the PNG named by the
	/// first argument.
	/// </summary>
	public static class Program {
		public static void Main(string[] args) {
			double[] tmpXs = { 0, 2, 4, 6, 8, 10 };
			double[] tmpMids = { 20, 35, 30, 50, 60, 55 };
			double[] tmpMaxs = new double[tmpMids.Length];
			double[] tmpMins = new double[tmpMids.Length];
			for(int i = 0; i < tmpMids.Length; i++) {
				tmpMaxs[i] = tmpMids[i] + 10;
				tmpMins[i] = tmpMids[i] - 5;
			}
			using(Bitmap tmpBitmap = new Bitmap(400, 300)) {
				using(System.Drawing.Graphics tmpGraphics = System.Drawing.Graphics.FromImage(tmpBitmap)) {
					tmpGraphics.Clear(Color.White);
					// The client rectangle matches the frame drawn next. The data rectangle spans
					// x 0..10 and y 0..100, so every sample, from 15 to 70, falls inside the plot.
					PpcmRectangleD tmpClient = new PpcmRectangleD(20, 20, 360, 260);
					tmpGraphics.DrawRectangle(Pens.Gray, 20, 20, 360, 260);
					PpcmGraphics.DrawFuzzyPredictionIntervalBand(tmpGraphics, 3, 2, tmpXs, tmpMaxs, tmpMids, tmpMins,
						tmpClient, new PpcmRectangleD(0, 0, 10, 100), false, Color.White, Color.Blue, null);
				}
				tmpBitmap.Save(args[0], ImageFormat.Png);
			}
		}
	}
}
