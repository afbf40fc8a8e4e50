/*
 * Draws a fuzzy prediction interval band. Series of x values with upper, middle and lower y values
 * are mapped from data space to client pixels by a linear transformer, and the graphics is clipped
 * to the band's outline. The middle line is then walked in 4-pixel steps, each step filled as a
 * short quadrilateral whose vertical gradient runs from the back colour at its edges to the fore
 * colour at its centre. The public entry can clip to the client rectangle first, and each clip
 * change is undone by saving and restoring the graphics state. Angle, length and unit helpers and
 * a double-precision edge-based rectangle support this drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LorleFen.Ppcm.Graphics {
	/// <summary>
	/// Stores the four edges rather than an origin and size, so Width and Height are derived on
	/// each read; setting Left or Top moves only that edge and changes the size, leaving Right or
	/// Bottom in place.
	/// </summary>
	public class PpcmRectangleD {
		private double left;
		private double top;
		private double right;
		private double bottom;

		public PpcmRectangleD(double left, double top, double width, double height) {
			this.left = left;
			this.top = top;
			this.right = left + width;
			this.bottom = top + height;
		}

		public double Left { get { return this.left; } set { this.left = value; } }
		public double Top { get { return this.top; } set { this.top = value; } }
		public double Right { get { return this.right; } set { this.right = value; } }
		public double Bottom { get { return this.bottom; } set { this.bottom = value; } }
		public double Width { get { return (this.Right - this.Left); } }
		public double Height { get { return (this.Bottom - this.Top); } }
		public double X { get { return this.Left; } }
		public double Y { get { return this.Top; } }

		/// <summary>
		/// Each edge value is narrowed from double to float, which is why the conversion is
		/// explicit.
		/// </summary>
		public static explicit operator RectangleF(PpcmRectangleD value) { return new RectangleF((float)value.Left,(float)value.Top,(float)value.Width, (float)value.Height); }

	} // class PpcmRectangleD

	/// <summary>
	/// Provides some utility methods for drawing graphs
	/// </summary>
	public class PpcmGraphics {

		/// <summary>
		/// Converts the specified radians value to degrees
		/// </summary>
		/// <param name="radians">Angle in radians</param>
		/// <returns>Angle in degrees</returns>
		public static double RadToDeg(double radians) { return (radians * (180 / Math.PI)); }

		/// <summary>
		/// Converts the specified degrees value to radians
		/// </summary>
		/// <param name="degrees">Angle in degrees</param>
		/// <returns>Angle in radians</returns>
		public static double DegToRad(double degrees) { return (degrees * Math.PI / 180); }

		/// <summary>
		/// Returns the direction from start to finish in degrees, in the range 0 up to but not
		/// including 360, counterclockwise as seen on screen where y grows downward, so a finish
		/// higher on screen than start gives an angle below 180.
		/// </summary>
		public static double GetLineAngle(PointF start, PointF finish) {
			// Start Y at or below finish Y in value means finish is at the same height or higher
			// on screen.
			bool tmpIsStartXSmaller = start.X <= finish.X;
			bool tmpIsStartYGreater = start.Y >= finish.Y;
			double tmpDistanceX = Math.Abs(finish.X - start.X);
			double tmpDistanceY = Math.Abs(start.Y - finish.Y);
			double tmpDegrees, tmpSlopeDiffY, tmpSlopeDiffX;

			// Axis-aligned lines get exact angles; if start equals finish both distances are zero
			// and 90 is returned.
			if(tmpDistanceX == 0) {
				if(tmpIsStartYGreater) { return 90d; } else { return 270d; }
			} else if(tmpDistanceY == 0) {
				if(tmpIsStartXSmaller) { return 0d; } else { return 180d; }
			}

			tmpDegrees = 0;
			// Each branch below takes the arctangent of the smaller distance over the larger, so
			// the ratio it uses never exceeds 1; both forms give the same angle.
			tmpSlopeDiffY = (tmpDistanceX / tmpDistanceY);
			tmpSlopeDiffX = (tmpDistanceY / tmpDistanceX);

			// first quadrant, start is bottom left
			if(tmpIsStartXSmaller && tmpIsStartYGreater) {
				if(tmpDistanceX < tmpDistanceY) {
					tmpDegrees = 90d - RadToDeg(Math.Atan(tmpSlopeDiffY));
				} else if(tmpDistanceX >= tmpDistanceY) {
					// Example: start (0,10) and finish (10,0) have equal distances, so the angle
					// is atan(1) = 45.
					tmpDegrees = RadToDeg(Math.Atan(tmpSlopeDiffX));
				}
			}
			
			// fourth quadrant, start is top left
			if(tmpIsStartXSmaller && !tmpIsStartYGreater) {
				if(tmpDistanceX < tmpDistanceY) {
					// Example: start (0,0) and finish (1,2) put finish lower on screen with dX 1 <
					// dY 2, giving 270 + atan(0.5) ≈ 296.57.
					tmpDegrees = 270d + RadToDeg(Math.Atan(tmpSlopeDiffY));
				} else if(tmpDistanceX >= tmpDistanceY) {
					tmpDegrees = 360d - RadToDeg(Math.Atan(tmpSlopeDiffX));
				}
			}

			// second quadrant, start is bottom right
			if(!tmpIsStartXSmaller && tmpIsStartYGreater) {
				if(tmpDistanceX < tmpDistanceY) {
					tmpDegrees = 90d + RadToDeg(Math.Atan(tmpSlopeDiffY));
				} else if(tmpDistanceX >= tmpDistanceY) {
					tmpDegrees = 180d - RadToDeg(Math.Atan(tmpSlopeDiffX));
				}
			}
			
			// third quadrant, start is top right
			if(!tmpIsStartXSmaller && !tmpIsStartYGreater) {
				if(tmpDistanceX < tmpDistanceY) {
					tmpDegrees = 270d - RadToDeg(Math.Atan(tmpSlopeDiffY));
				} else if(tmpDistanceX >= tmpDistanceY) {
					tmpDegrees = 180d + RadToDeg(Math.Atan(tmpSlopeDiffX));
				}
			}

			return (tmpDegrees % 360);
		}

		public static double GetLineLength(PointF start, PointF finish) {
			double tmpDistanceX = finish.X - start.X;
			double tmpDistanceY = finish.Y - start.Y;
			// Euclidean distance; (0,0) to (3,4) gives 5.
			return (Math.Sqrt(Math.Pow(tmpDistanceX,2) + Math.Pow(tmpDistanceY,2)));
		}

		enum FuzzyLineOrientation { Horizontal, Parallel };
		enum SideOrientation { Vertical, Orthogonal };

		/// <summary>
		/// Builds the corners of a quadrilateral around the segment; with both sides Vertical the
		/// order is start-top, finish-top, finish-bottom, start-bottom, tracing the outline without
		/// crossing. leftWidth sets the side height at start and rightWidth at finish, each centred
		/// on its end point.
		/// </summary>
		private static PointF[] GetBoxAroundLine(PointF start, PointF finish, double leftWidth, double rightWidth, SideOrientation leftSideOrientation, SideOrientation rightSideOrientation) {
			PointF[] tmpReturn = new PointF[4];
			// The angle is only needed for Orthogonal sides, so it is skipped when both are
			// Vertical.
			double tmpLineAngle = (((leftSideOrientation == SideOrientation.Orthogonal) || (rightSideOrientation == SideOrientation.Orthogonal)) ? (GetLineAngle(start,finish)) : (0));
			float tmpVertMinDist;
			double tmpOrthLeftPtDistX, tmpOrthLeftPtDistY, tmpOrthRightPtDistX, tmpOrthRightPtDistY;

			switch(leftSideOrientation) {
				case SideOrientation.Vertical :
					tmpVertMinDist = (float)(leftWidth/2);
					tmpReturn[0].X = start.X;
					tmpReturn[0].Y = start.Y - tmpVertMinDist;
					tmpReturn[3].X = start.X;
					tmpReturn[3].Y = start.Y + tmpVertMinDist;
					break;
				case SideOrientation.Orthogonal :
					// These offsets equal (w/2)·sin(angle) in x and (w/2)·cos(angle) in y,
					// perpendicular to the line on screen; for a horizontal line with leftWidth 10
					// the offset is (0,5), putting corner 0 five pixels above start as in the
					// Vertical case. This case fills corners 0 and 2.
					tmpOrthLeftPtDistX = ((leftWidth/2) * Math.Cos(DegToRad(90-tmpLineAngle)));
					tmpOrthLeftPtDistY = ((leftWidth/2) * Math.Sin(DegToRad(90-tmpLineAngle)));
					tmpOrthRightPtDistX = ((rightWidth/2) * Math.Cos(DegToRad(90-tmpLineAngle)));
					tmpOrthRightPtDistY = ((rightWidth/2) * Math.Sin(DegToRad(90-tmpLineAngle)));
					tmpReturn[0] = new PointF((float)(start.X - tmpOrthLeftPtDistX), (float)(start.Y - tmpOrthLeftPtDistY));
					tmpReturn[2] = new PointF((float)(finish.X + tmpOrthRightPtDistX), (float)(finish.Y + tmpOrthRightPtDistY));
					break;
				default :
					throw new NotSupportedException("Unsupported value for leftSideOrientation : " + leftSideOrientation.ToString());
			}

			switch(rightSideOrientation) {
				case SideOrientation.Vertical :
					tmpVertMinDist = (float)(rightWidth/2);
					tmpReturn[1].X = finish.X;
					tmpReturn[1].Y = finish.Y - tmpVertMinDist;
					tmpReturn[2].X = finish.X;
					tmpReturn[2].Y = finish.Y + tmpVertMinDist;
					break;
				case SideOrientation.Orthogonal :
					tmpOrthLeftPtDistX = ((leftWidth/2) * Math.Cos(DegToRad(90-tmpLineAngle)));
					tmpOrthLeftPtDistY = ((leftWidth/2) * Math.Sin(DegToRad(90-tmpLineAngle)));
					tmpOrthRightPtDistX = ((rightWidth/2) * Math.Cos(DegToRad(90-tmpLineAngle)));
					tmpOrthRightPtDistY = ((rightWidth/2) * Math.Sin(DegToRad(90-tmpLineAngle)));
					// The Orthogonal right case fills corners 1 and 3.
					tmpReturn[1] = new PointF((float)(finish.X - tmpOrthRightPtDistX), (float)(finish.Y - tmpOrthRightPtDistY));
					tmpReturn[3] = new PointF((float)(start.X + tmpOrthLeftPtDistX), (float)(start.Y + tmpOrthLeftPtDistY));
					break;
				default :
					throw new NotSupportedException("Unsupported value for leftSideOrientation : " + leftSideOrientation.ToString());
			}

			return tmpReturn;
		}

		/// <summary>
		/// Fills the box around one segment with a gradient across its thickness: the brush runs
		/// from the box's top edge above start, in backColor, down to start, in foreColor, and
		/// TileFlipX mirrors it past start so the lower half fades back to backColor.
		/// </summary>
		private static void DrawFuzzyLine(System.Drawing.Graphics graphics, PointF start, PointF finish, double leftWidth, double rightWidth, Color backColor, Color foreColor, SideOrientation leftSide, SideOrientation rightSide, Blend blend) {
			PointF[] tmpBox;
			PointF tmpBlendStart;
			byte[] tmpPathTypes;
			GraphicsPath tmpPath;
			LinearGradientBrush tmpBrush;

			// For a Vertical left side the top-edge point is leftWidth/2 straight above start;
			// otherwise it is corner 0 of an Orthogonal box.
			if(leftSide == SideOrientation.Vertical) {
				tmpBlendStart = new PointF(start.X, start.Y - (float)(leftWidth/2));
			} else {
				tmpBox = GetBoxAroundLine(start,finish,leftWidth,rightWidth,SideOrientation.Orthogonal,rightSide);
				tmpBlendStart = tmpBox[0];
			}

			tmpBox = GetBoxAroundLine(start,finish,leftWidth,rightWidth,leftSide,rightSide);

			// Type 0 starts the figure at corner 0 and each 1 adds a line to the next corner.
			tmpPathTypes = new byte[4]{ 0,1,1,1 };
			tmpPath = new GraphicsPath(tmpBox,tmpPathTypes);

			// A zero left width puts the gradient's first point on start, leaving it no direction,
			// so the path is disposed and nothing is drawn.
			if(tmpBlendStart.Equals(start)) { tmpPath.Dispose(); return; }
			tmpBrush = new LinearGradientBrush(tmpBlendStart,start,backColor,foreColor);
			try {
				// Without a blend the brush keeps its plain two-colour linear fade.
				if(blend != null) {
				    tmpBrush.Blend = blend;
				}
                tmpBrush.WrapMode = WrapMode.TileFlipX;
			    graphics.FillPath(tmpBrush,tmpPath);
			} finally {
				if(tmpBrush != null) {tmpBrush.Dispose();}
				tmpPath.Dispose();
			}
		}


		/// <summary>
		/// Intersects the current clip with a closed polygon made of the stretched upper edge
		/// traced left to right and then the stretched lower edge traced right to left, so for
		/// increasing x values the outline does not cross itself.
		/// </summary>
		private static void CreateFuzzyBandClippingRegion(System.Drawing.Graphics graphics, PpcmGraphicsLinearCoordinateTransformer transformer, double probabilityIntervalDisplayStandardDeviations, double probabilityIntervalStandardDeviations, double[] xValues, double[] yValuesMax, double[] yValuesMid, double[] yValuesMin) {
			// The max-minus-mid offset above mid and the mid-minus-min offset below it are stretched
			// by display sd over interval sd. For example, 3 over 2 gives 1.5. yValuesMax,
			// yValuesMid and yValuesMin must be at least as long as xValues.
			double scaleFactor = (probabilityIntervalDisplayStandardDeviations / probabilityIntervalStandardDeviations);

			// The first half holds the upper edge and the second half the lower edge, one point
			// per x value in each.
			PointF[] pathPoints = new PointF[xValues.Length * 2];
			
			//Fill in the points going from left to right
			for(int i = 0; i < xValues.Length; i++) {
				double offset = (yValuesMax[i] - yValuesMid[i]) * scaleFactor;
				pathPoints[i] = transformer.DataPointToClientCoordinate(xValues[i], yValuesMid[i] + offset);
			}

			//Fill in the points going from right to left
			int o = xValues.Length;
			for(int i = xValues.Length - 1; i >= 0; i--) {
				double offset = (yValuesMid[i] - yValuesMin[i]) * scaleFactor;
				pathPoints[o] = transformer.DataPointToClientCoordinate(xValues[i], yValuesMid[i] - offset);
				o++;
			}

			//Create the graphics path
			GraphicsPath path = new GraphicsPath();
			path.StartFigure();
			// With no x values no lines are added and the figure stays empty.
			if(pathPoints.Length > 0) path.AddLines(pathPoints);
			path.CloseFigure();

			//Clip 'graphics' to 'path'
			graphics.SetClip(path, CombineMode.Intersect);
			path.Dispose();
		}

		/// <summary>
		/// Public entry: unless the caller has already clipped to clientCoordinateBoundary, saves
		/// the state, clips to that rectangle, draws, and restores in finally even if drawing
		/// throws; when already clipped the caller's state is left as it is here.
		/// </summary>
		public static void DrawFuzzyPredictionIntervalBand(
			System.Drawing.Graphics graphics,
			double probabilityIntervalDisplayStandardDeviations,
			double probabilityIntervalStandardDeviations,
			double[] xValues,
			double[] yValuesMax,
			double[] yValuesMid,
			double[] yValuesMin,
			PpcmRectangleD clientCoordinateBoundary,
			PpcmRectangleD dataCoordinateBoundary,
			bool clientCoordinateBoundaryAlreadyClipped,
			Color backColor,
			Color foreColor,
			Blend blend) {

			GraphicsState graphicsState = null;
			if(!clientCoordinateBoundaryAlreadyClipped) graphicsState = graphics.Save();
			try {
				if(!clientCoordinateBoundaryAlreadyClipped) graphics.SetClip((RectangleF)clientCoordinateBoundary);
				_DrawFuzzyPredictionIntervalBand(graphics, probabilityIntervalDisplayStandardDeviations, probabilityIntervalStandardDeviations, xValues, yValuesMax, yValuesMid, yValuesMin, clientCoordinateBoundary, dataCoordinateBoundary, backColor, foreColor, blend);
			} finally {
				if(graphicsState != null) { 
					graphics.Restore(graphicsState);
					graphicsState = null;
				}
			}
		}
		/// <summary>
		/// Draws the band segment by segment between consecutive x values; the three y arrays must
		/// be at least as long as xValues. The band clip is set inside a state saved here, so it is
		/// removed on exit without touching the caller's clip.
		/// </summary>
		private static void _DrawFuzzyPredictionIntervalBand(
			System.Drawing.Graphics graphics,
			double probabilityIntervalDisplayStandardDeviations,
			double probabilityIntervalStandardDeviations,
			double[] xValues,
			double[] yValuesMax,
			double[] yValuesMid,
			double[] yValuesMin,
			PpcmRectangleD clientCoordinateBoundary,
			PpcmRectangleD dataCoordinateBoundary,
			Color backColor,
			Color foreColor,
			Blend blend) {
			// Command Data for FuzzyLine
			double tmpLastX = 0, tmpLastMax = 0, tmpLastMin = 0, tmpLastMid = 0;
			double tmpCurX, tmpCurMax, tmpCurMin, tmpCurMid;
			PpcmGraphicsLinearCoordinateTransformer tmpLCT = new PpcmGraphicsLinearCoordinateTransformer(dataCoordinateBoundary,clientCoordinateBoundary);
			
			// needed because of (Probability interval can be expanded for display)
			double pDisplayPIscaleCorrectionFactor = probabilityIntervalStandardDeviations;

			// display variable
			GraphicsState tmpGraphicsState = graphics.Save();
			try {
				// clip graphics to display region, so there is no overdrawing
				CreateFuzzyBandClippingRegion(graphics,tmpLCT,probabilityIntervalDisplayStandardDeviations,probabilityIntervalStandardDeviations,xValues,yValuesMax,yValuesMid,yValuesMin);
				PointF tmpLastMinPoint, tmpLastMidPoint, tmpLastMaxPoint, tmpCurMinPoint, tmpCurMidPoint, tmpCurMaxPoint;
				double tmpGradient, tmpNewGradLeft, tmpNewGradRight, tmpMaxCurXPt, tmpIncreaseFactor;
				float tmpXStart;
				int i, j;

				// draw avg bars to fill up slopes
				for(i = 0; i < xValues.Length; i++) {
					tmpCurX = xValues[i];
					tmpCurMid = yValuesMid[i];
					tmpCurMax = yValuesMax[i];
					tmpCurMin = yValuesMin[i];
					// The first point only seeds the previous values, so fewer than two points
					// draw nothing.
					if(i == 0) {
						tmpLastX = tmpCurX;
						tmpLastMax = tmpCurMax;
						tmpLastMin = tmpCurMin;
						tmpLastMid = tmpCurMid;
						continue;
					}

					// Max maps above min on screen, so min Y minus max Y is a positive pixel
					// height whenever max exceeds min.
					tmpLastMinPoint = tmpLCT.DataPointToClientCoordinate(tmpLastX,tmpLastMin);
					tmpLastMidPoint = tmpLCT.DataPointToClientCoordinate(tmpLastX,tmpLastMid);
					tmpLastMaxPoint = tmpLCT.DataPointToClientCoordinate(tmpLastX,tmpLastMax);
					tmpCurMinPoint = tmpLCT.DataPointToClientCoordinate(tmpCurX,tmpCurMin);
					tmpCurMidPoint = tmpLCT.DataPointToClientCoordinate(tmpCurX,tmpCurMid);
					tmpCurMaxPoint = tmpLCT.DataPointToClientCoordinate(tmpCurX,tmpCurMax);

					// Stroke thickness is the interval height scaled to 3 standard deviations:
					// with interval sd 2 the factor is 1.5, a 20-pixel interval gives a 30-pixel
					// stroke, and the band clip trims it to the display width.
					tmpIncreaseFactor = (3/pDisplayPIscaleCorrectionFactor);
					tmpNewGradLeft = ((tmpLastMinPoint.Y - tmpLastMaxPoint.Y) * tmpIncreaseFactor);
					tmpNewGradRight = ((tmpCurMinPoint.Y - tmpCurMaxPoint.Y) * tmpIncreaseFactor);

					// Screen slope of the middle line per pixel of x, positive when the line rises
					// on screen; when both points share a client X the loop below does not run.
					tmpGradient = (tmpLastMidPoint.Y - tmpCurMidPoint.Y) / (tmpCurMidPoint.X - tmpLastMidPoint.X);

					// draw bar lines for each step within coordinate
					j = 0;
					// Steps 4 pixels at a time and each stroke spans up to 5, so neighbours
					// overlap by one pixel; the last ends one pixel past the segment. With mid X
					// from 10 to 20, strokes start at 10, 14 and 18 and end at 15, 19 and 21.
					for(tmpXStart = tmpLastMidPoint.X; tmpXStart < tmpCurMidPoint.X; tmpXStart += 4) {
						tmpMaxCurXPt = Math.Ceiling(tmpXStart + 5);
						if(tmpMaxCurXPt > tmpCurMidPoint.X) { tmpMaxCurXPt = (tmpCurMidPoint.X + 1); }
						// Step j starts 4·j·gradient above lastMid and ends one step further,
						// start Y rounded up and end Y down; every stroke in the segment gets the
						// left width at its start and the right width at its end.
						DrawFuzzyLine(graphics,
							new PointF((float)Math.Floor(tmpXStart),(float)Math.Ceiling(tmpLastMidPoint.Y - (j * (4 * tmpGradient)))),
							new PointF((float)tmpMaxCurXPt,(float)Math.Floor(tmpLastMidPoint.Y - (j + 1) * (4 * tmpGradient))),
							tmpNewGradLeft,tmpNewGradRight,backColor,foreColor,
							SideOrientation.Vertical,SideOrientation.Vertical,blend);
						j++;
					}
					// The current point becomes the previous one for the next segment.
					tmpLastX = tmpCurX;
					tmpLastMax = tmpCurMax;
					tmpLastMin = tmpCurMin;
					tmpLastMid = tmpCurMid;
				}
			} finally {
				// Restoring drops the band clip even if a stroke throws.
				graphics.Restore(tmpGraphicsState);
				tmpGraphicsState = null;
			}
		} // DrawFuzzyPredictionIntervalBand
	} // PpcmGraphics


	/// <summary>
	/// Maps data coordinates to client pixels with one scale and offset per axis, keeping x's
	/// direction and flipping y.
	/// </summary>
	internal class PpcmGraphicsLinearCoordinateTransformer {
		private double xOffset;
		private double xScaleFactor;
		private double yOffset;
		private double yScaleFactor;

		public PpcmGraphicsLinearCoordinateTransformer(PpcmRectangleD dataBoundary, PpcmRectangleD coordinateBoundary) {
			this.xScaleFactor = coordinateBoundary.Width / dataBoundary.Width;
			// Data y grows upward while screen y grows downward, so the scale is negated. With
			// data Top=10, Height=10 and client Top=0, Height=100, data y=10 maps to client 100 and
			// data y=20 maps to client 0.
			this.yScaleFactor = -(coordinateBoundary.Height / dataBoundary.Height); // y is flipped
			// Sends dataBoundary.X to client Left: data Left 0, Width 50 and client Left 100,
			// Width 200 give scale 4 and offset 100, so data x 25 lands at 200.
			this.xOffset = coordinateBoundary.Left - this.xScaleFactor * dataBoundary.X;
			// This offset sends data y equal to dataBoundary.Y (its Top) to client Bottom and data y
			// equal to its Bottom to client Top, so dataBoundary.Y is read as the lowest data value.
			this.yOffset = coordinateBoundary.Bottom - this.yScaleFactor * dataBoundary.Y; // y is flipped
		}

		public PointF DataPointToClientCoordinate(double x, double y) {
			return new PointF() { X = (float)(this.xOffset + x * this.xScaleFactor), Y = (float)(this.yOffset + y * this.yScaleFactor) };
		}

		/// <summary>
		/// Maps the two corners separately; since y is flipped, a rectangle with positive data
		/// height comes out with a negative height, its location on the lower screen edge.
		/// </summary>
		public RectangleF DataPointToClientCoordinate(RectangleF rectangle) {
			PointF upperLeftPoint = this.DataPointToClientCoordinate(rectangle.Left, rectangle.Top);
			PointF bottomRightPoint = this.DataPointToClientCoordinate(rectangle.Right, rectangle.Bottom);
			return new RectangleF(
				upperLeftPoint,
				new SizeF(
					bottomRightPoint.X - upperLeftPoint.X,
					bottomRightPoint.Y - upperLeftPoint.Y));
		}
	} // class PpcmGraphicsLinearCoordinateTransformer
} // namespace LorleFen.Ppcm.Graphics
