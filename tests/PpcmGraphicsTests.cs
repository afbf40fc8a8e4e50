/*
 * Checks the angle and length helpers, the rectangle type and the linear data-to-client transform.
 * It also checks the band drawing by sampling pixels of a bitmap. All tests share one client and
 * data rectangle, so expected pixel positions follow from 36 px per x unit and 2.6 px per y unit,
 * with y flipped. Pixel colours are compared through AssertNear, never exactly.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Xunit;

namespace LorleFen.Ppcm.Graphics.Tests {
	public class PpcmGraphicsTests {
		// Plot of 360x260 px at (20,20) for data x 0..10 and y 0..100: 36 px per x, 2.6 px per y.
		private static readonly PpcmRectangleD client = new PpcmRectangleD(20, 20, 360, 260);
		private static readonly PpcmRectangleD data = new PpcmRectangleD(0, 0, 10, 100);

		// libgdiplus blends a little differently from Windows' GDI+, so channels get a margin.
		private static void AssertNear(Color expected, Color actual) {
			// Each channel may differ by up to 40; a larger difference in any one channel fails,
			// and the message shows both colours.
			Assert.True(Math.Abs(expected.R - actual.R) <= 40 && Math.Abs(expected.G - actual.G) <= 40 && Math.Abs(expected.B - actual.B) <= 40, "expected " + expected + ", got " + actual);
		}

		[Fact]
		public void AngleUnitsConvert() {
			Assert.Equal(180d, PpcmGraphics.RadToDeg(Math.PI), 10);
			Assert.Equal(Math.PI / 2, PpcmGraphics.DegToRad(90), 10);
		}

		[Theory]
		[InlineData(11, 10, 0)]
		[InlineData(10, 9, 90)]
		[InlineData(9, 10, 180)]
		[InlineData(10, 11, 270)]
		[InlineData(12, 9, 26.565051177)]
		[InlineData(11, 8, 63.434948823)]
		[InlineData(9, 8, 116.565051177)]
		[InlineData(8, 9, 153.434948823)]
		[InlineData(8, 11, 206.565051177)]
		[InlineData(9, 12, 243.434948823)]
		[InlineData(11, 12, 296.565051177)]
		[InlineData(12, 11, 333.434948823)]
		[InlineData(10, 10, 90)]
		public void LineAngleIsCounterClockwiseOnScreen(float finishX, float finishY, double expected) {
			Assert.Equal(expected, PpcmGraphics.GetLineAngle(new PointF(10, 10), new PointF(finishX, finishY)), 6);
		}

		[Fact]
		public void LineLengthIsEuclidean() {
			Assert.Equal(5d, PpcmGraphics.GetLineLength(new PointF(1, 2), new PointF(4, 6)), 10);
		}

		[Fact]
		public void RectangleKeepsEdgesAndConverts() {
			PpcmRectangleD tmpRect = new PpcmRectangleD(10, 20, 30, 40);
			Assert.Equal(40d, tmpRect.Right);
			Assert.Equal(60d, tmpRect.Bottom);
			// Right stays at 40 while Left moves, so Width shrinks from 30 to 25.
			tmpRect.Left = 15;
			Assert.Equal(25d, tmpRect.Width);
			Assert.Equal(new RectangleF(15, 20, 25, 40), (RectangleF)tmpRect);
		}

		[Fact]
		public void TransformerMapsDataOntoClient() {
			PpcmGraphicsLinearCoordinateTransformer tmpLCT = new PpcmGraphicsLinearCoordinateTransformer(data, client);
			// Data y is flipped: the data rectangle's Top (y 0) lands on the client bottom 280,
			// and its Bottom (y 100) lands on the client top 20.
			Assert.Equal(new PointF(20, 280), tmpLCT.DataPointToClientCoordinate(data.Left, data.Top));
			Assert.Equal(new PointF(380, 20), tmpLCT.DataPointToClientCoordinate(data.Right, data.Bottom));
			// x 2 maps to 20 + 2*36 = 92, and the width is 4*36 = 144. y 10 maps to 280 - 26 =
			// 254, and the height 20*2.6 = 52 turns negative because of the flip.
			Assert.Equal(new RectangleF(92, 254, 144, -52), tmpLCT.DataPointToClientCoordinate(new RectangleF(2, 10, 4, 20)));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void BandIsDrawnBetweenMinAndMax(bool withBlend) {
			double[] tmpMids = { 20, 35, 30, 50, 60, 55 };
			double[] tmpMaxs = new double[6], tmpMins = new double[6];
			for(int i = 0; i < 6; i++) { tmpMaxs[i] = tmpMids[i] + 10; tmpMins[i] = tmpMids[i] - 3; }
			// With a Blend, the same two pixels must come out blue and white as without one.
			Blend tmpBlend = withBlend ? new Blend() { Factors = new float[] { 0, 0.2f, 1 }, Positions = new float[] { 0, 0.5f, 1 } } : null;
			using(Bitmap tmpBitmap = new Bitmap(400, 300))
			using(System.Drawing.Graphics tmpGraphics = System.Drawing.Graphics.FromImage(tmpBitmap)) {
				tmpGraphics.Clear(Color.White);
				PpcmGraphics.DrawFuzzyPredictionIntervalBand(tmpGraphics, 3, 2, new double[] { 0, 2, 4, 6, 8, 10 }, tmpMaxs, tmpMids, tmpMins, client, data, false, Color.White, Color.Blue, tmpBlend);
				// Data (4, 30) is client (164, 202). The lower edge lies 1.5 * 3 data = 11.7 px
				// below it, the bar reaches 25 px.
				AssertNear(Color.Blue, tmpBitmap.GetPixel(166, 202));
				// y 217 is 15 px below the point, past the 11.7 px lower edge, so the background
				// must show there.
				AssertNear(Color.White, tmpBitmap.GetPixel(166, 217));
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void BandIsClippedToClientOrCallersClip(bool alreadyClipped) {
			// A flat band at client y 150 that runs past both sides of the plot.
			double[] tmpXs = { -2, 4, 12 }, tmpMids = { 50, 50, 50 }, tmpMaxs = { 60, 60, 60 }, tmpMins = { 40, 40, 40 };
			using(Bitmap tmpBitmap = new Bitmap(400, 300))
			using(System.Drawing.Graphics tmpGraphics = System.Drawing.Graphics.FromImage(tmpBitmap)) {
				tmpGraphics.Clear(Color.White);
				if(alreadyClipped) { tmpGraphics.SetClip(new Rectangle(0, 0, 200, 300)); }
				// The clip is captured before the call so the test can assert that the call leaves
				// it unchanged.
				RectangleF tmpClipBefore = tmpGraphics.ClipBounds;
				PpcmGraphics.DrawFuzzyPredictionIntervalBand(tmpGraphics, 3, 2, tmpXs, tmpMaxs, tmpMids, tmpMins, client, data, alreadyClipped, Color.White, Color.Blue, null);
				Assert.Equal(tmpClipBefore, tmpGraphics.ClipBounds);
				// Data y 50 is client y 150. x 10 lies left of the client edge at 20, so it is
				// blue only when the method relies on the caller's wider clip.
				AssertNear(alreadyClipped ? Color.Blue : Color.White, tmpBitmap.GetPixel(10, 150));
				// x 300 is inside the client but outside the caller's 200 px clip.
				AssertNear(alreadyClipped ? Color.White : Color.Blue, tmpBitmap.GetPixel(300, 150));
			}
		}

		[Fact]
		public void BandOfOnePointDrawsNothing() {
			using(Bitmap tmpBitmap = new Bitmap(400, 300))
			using(System.Drawing.Graphics tmpGraphics = System.Drawing.Graphics.FromImage(tmpBitmap)) {
				tmpGraphics.Clear(Color.White);
				// A single point gives no segment to fill, so the plot centre stays white.
				PpcmGraphics.DrawFuzzyPredictionIntervalBand(tmpGraphics, 3, 2, new double[] { 5 }, new double[] { 60 }, new double[] { 50 }, new double[] { 40 }, client, data, false, Color.White, Color.Blue, null);
				AssertNear(Color.White, tmpBitmap.GetPixel(200, 150));
			}
		}
	}
}
