/*
 * Builds an OxyPlot chart model from a list of measurements. It adds one line series for each
 * measurement type in the first measurement's category. Every known type also gets three scatter
 * series (normal, above range, below range), each found later by its tag. Each value goes into its
 * type's line series and into the one scatter series that matches its range class, and a date axis
 * then covers up to the last 30 days. Touch handlers use a shared flag to tell a tap from a pan or
 * pinch. A tap goes to HandleTouch, which finds the nearest point and passes its date, value and
 * type to the caller's callback.
 */
using System;
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Newtonsoft.Json;
using garderen.Domain;
using garderen.Helpers;

namespace garderen
{
	public static class ChartHelper
	{
		/// <summary>
		/// Base font size; every font size is multiplied by displayDensity, so a density of 2 gives
		/// 14.
		/// </summary>
		private static double DEFAULT_FONT_SIZE = 7;
		private static double DEFAULT_MARKER_SIZE = 2.5F;
		/// <summary>
		/// Number of days the date axis reaches back from the last measurement.
		/// </summary>
		private static int DEFAULT_DAYS = 30;
		/// <summary>
		/// Pixel threshold scaled by displayDensity: a drag longer than this cancels a tap, and a
		/// touched point must lie closer than this to count.
		/// </summary>
		private static double DELTA_MAX = 10;

		/// <summary>
		/// Splitting a series tag on this character gives the measurement type id as its first
		/// part.
		/// </summary>
		private static char SERIES_TAG_SEPARATOR = '_';
		private static string SERIES_TAG_NORMAL = "_NORMAL";
		private static string SERIES_TAG_ABOVE = "_ABOVE";
		private static string SERIES_TAG_BELOW = "_BELOW";

		/// <summary>
		/// Set by the touch handlers when a gesture moves or zooms the plot; being static, it is
		/// shared by every model this class creates.
		/// </summary>
		private static bool isTranslatedOrScaled = false;

		/// <summary>
		/// Returns null for null or empty input; otherwise returns the model with its series, axes
		/// and touch handlers attached.
		/// </summary>
		public static PlotModel CreateModel (List<Measurement> measurements, float displayDensity = 1, Action<DateTime, decimal, MeasurementType> touchHandler = null) {
			if (measurements == null || measurements.Count == 0) {
				return null;
			}

			PlotModel plotModel = new PlotModel { 
				DefaultFontSize = DEFAULT_FONT_SIZE * displayDensity, 
				TitleFontSize = DEFAULT_FONT_SIZE * displayDensity, 
				SubtitleFontSize = DEFAULT_FONT_SIZE * displayDensity,
				LegendFontSize = DEFAULT_FONT_SIZE * displayDensity, 
				LegendTitleFontSize = DEFAULT_FONT_SIZE * displayDensity,
				IsLegendVisible = true, 
				LegendOrientation = LegendOrientation.Horizontal, 
				LegendPosition = LegendPosition.TopCenter,
				LegendPlacement = LegendPlacement.Outside, 
				LegendBorder = OxyColors.Transparent, 
				LegendPadding = 0,
				PlotAreaBorderColor = OxyColors.Transparent,
			};

			// add all measurement type series
			foreach (MeasurementType measurementType in SharedData.MeasurementTypes) {
				// if measurement category is same as category of 1st measurement, add line series
				if (measurementType.MeasurementCategory.Equals(measurements[0].MeasurementCategory)) {
					// Line series are created only for types in the same category as
					// measurements[0]; the tag is the plain type id so values can be matched to it
					// below.
					LineSeries lineSeries = new LineSeries { 
						FontSize = DEFAULT_FONT_SIZE * displayDensity, 
						Title = measurementType.TranslatedName, 
						Color = OxyColor.Parse(measurementType.Color), 
						MarkerType = MarkerType.None,
						Tag = measurementType.Id
					};
					plotModel.Series.Add(lineSeries);
				}
				// add normal scatter series for measurement name
				ScatterSeries normalScatterSeries = new ScatterSeries { 
					MarkerType = MarkerType.Circle, 
					MarkerSize = DEFAULT_MARKER_SIZE * displayDensity, 
					MarkerStroke = OxyColors.White, 
					MarkerFill = OxyColor.Parse("#009900"),
					Tag = measurementType.Id + SERIES_TAG_NORMAL
				};
				plotModel.Series.Add(normalScatterSeries);
				// add above scatter series for measurement name
				ScatterSeries aboveScatterSeries = new ScatterSeries { 
					MarkerType = MarkerType.Circle, 
					MarkerSize = DEFAULT_MARKER_SIZE * displayDensity, 
					MarkerStroke = OxyColors.White, 
					MarkerFill = OxyColor.Parse("#cc0000"),
					Tag = measurementType.Id + SERIES_TAG_ABOVE
				};
				plotModel.Series.Add(aboveScatterSeries);
				// add below scatter series for measurement name
				ScatterSeries belowScatterSeries = new ScatterSeries { 
					MarkerType = MarkerType.Circle, 
					MarkerSize = DEFAULT_MARKER_SIZE * displayDensity, 
					MarkerStroke = OxyColors.White, 
					MarkerFill = OxyColor.Parse("#0000cc"),
					Tag = measurementType.Id + SERIES_TAG_BELOW
				};
				plotModel.Series.Add(belowScatterSeries);
			}

			// add measurements data
			// add measurement values to line and scatter series
			Measurement firstProcessedMeasurement = null;

			// Ends as the final element of the list, whose date becomes the axis maximum.
			Measurement lastMeasurement = null;
			foreach (Measurement measurement in measurements) {
				if (firstProcessedMeasurement == null) {
					firstProcessedMeasurement = measurement;
				}
				foreach (MeasurementValue measurementValue in measurement.MeasurementValues) {
					// The range class decides which one of the three scatter series receives this
					// value.
					OutOfRangeType outOfRangeType = measurementValue.GetOutOfRangeType(SharedData.Ranges);
					// Every series is scanned for each value, so a value whose type has no line
					// series still gets its scatter point.
					foreach (Series series in plotModel.Series) {
						if (series is LineSeries && series.Tag.Equals(measurementValue.MeasurementType.Id)) {
							DataPoint point = new DataPoint(DateTimeAxis.ToDouble(measurement.Date), Convert.ToDouble(measurementValue.Value));
							(series as LineSeries).Points.Add(point);
						} else if (series is ScatterSeries) {
							// add scatter point
							if ((outOfRangeType == OutOfRangeType.Normal && series.Tag.Equals(measurementValue.MeasurementType.Id + SERIES_TAG_NORMAL)) ||
							    (outOfRangeType == OutOfRangeType.Above && series.Tag.Equals(measurementValue.MeasurementType.Id + SERIES_TAG_ABOVE)) ||
							    (outOfRangeType == OutOfRangeType.Below && series.Tag.Equals(measurementValue.MeasurementType.Id + SERIES_TAG_BELOW))) {
								ScatterPoint point = new ScatterPoint(DateTimeAxis.ToDouble(measurement.Date), Convert.ToDouble(measurementValue.Value), DEFAULT_MARKER_SIZE * displayDensity);
								(series as ScatterSeries).Points.Add(point);
							}
						}
					}
				}
				lastMeasurement = measurement;
			}

			// lets do first total 30 days, 
			DateTime maximalDate = lastMeasurement.Date;
			// Example: if the last measurement is on day 40, the minimum is day 10; if the first
			// processed one is on day 25, the check below lifts the minimum to day 25.
			DateTime minimalDate = lastMeasurement.Date.AddDays(-DEFAULT_DAYS);
			if (firstProcessedMeasurement.Date > minimalDate) {
				minimalDate = firstProcessedMeasurement.Date;
			}
			plotModel.Axes.Add(new DateTimeAxis { 
				FontSize = DEFAULT_FONT_SIZE * displayDensity, 
				TitleFontSize = DEFAULT_FONT_SIZE * displayDensity, 
				Position = AxisPosition.Bottom, 
				IntervalType = DateTimeIntervalType.Seconds,
				Maximum = DateTimeAxis.ToDouble(maximalDate),
				Minimum = DateTimeAxis.ToDouble(minimalDate),
				MajorGridlineStyle = LineStyle.Solid,
				MajorGridlineColor = OxyColors.LightGray,
				MinorGridlineStyle = LineStyle.Solid,
				MinorGridlineColor = OxyColors.LightGray,
				Angle = -45,
				LabelFormatter = DateTimeFormatter,
			});
			plotModel.Axes.Add(new LinearAxis { 
				FontSize = DEFAULT_FONT_SIZE * displayDensity, 
				TitleFontSize = DEFAULT_FONT_SIZE * displayDensity, 
				Position = AxisPosition.Left,
				MajorGridlineStyle = LineStyle.Solid,
				MajorGridlineColor = OxyColors.LightGray,
				MinorGridlineStyle = LineStyle.Solid,
				MinorGridlineColor = OxyColors.LightGray,
			});

			// Each new touch clears the flag so the gesture is judged on its own.
			plotModel.TouchStarted += (sender, e) => {
				isTranslatedOrScaled = false;
				Logger.Info("TouchStarted ({0},{1})", e.Position.X, e.Position.Y);
			};
			plotModel.TouchDelta += (sender, e) => {
				Logger.Info("TouchDelta ({0},{1}) Length = {2}", e.Position.X, e.Position.Y, e.DeltaTranslation.Length);
				// Once set, the flag stays set until completion; with displayDensity 2, a move
				// longer than 20 pixels or any scale factor above 1 marks a pan or zoom.
				isTranslatedOrScaled = isTranslatedOrScaled || e.DeltaTranslation.Length > DELTA_MAX * displayDensity || e.DeltaScale.X > 1 || e.DeltaScale.Y > 1;
			};
			plotModel.TouchCompleted += (sender, e) => {
				// Only a gesture that neither moved nor zoomed is treated as a tap.
				if (!isTranslatedOrScaled) {
					Logger.Info("TouchCompleted ({0},{1})", e.Position.X, e.Position.Y);
					HandleTouch(plotModel, e.Position, displayDensity, touchHandler);
				}
				// Cleared after every gesture, whether or not it was a tap.
				isTranslatedOrScaled = false;
			};

			return plotModel;
		}

		/// <summary>
		/// Labels midnight ticks with weekday and day/month, and all other ticks with hour and
		/// minute.
		/// </summary>
		private static string DateTimeFormatter (double d) {
			DateTime date = DateTimeAxis.ToDateTime (d);
			if (date.Hour == 0 && date.Minute == 0) {
				return date.ToString ("ddd dd/MM");
			}
			return date.ToString ("HH:mm");
		}

		private static void HandleTouch (PlotModel plotModel, ScreenPoint position, float displayDensity = 1, Action<DateTime, decimal, MeasurementType> touchHandler = null) {
			// Looks for a series within 100 screen units of the touch; null means there is nothing
			// to report.
			Series series = plotModel.GetSeriesFromPoint (position, 100);
			if (series != null) {
				// Scatter tags are the type id plus a suffix, and line tags are the id alone, so
				// the first part is the id in both cases.
				string[] tags = series.Tag.ToString ().Split (SERIES_TAG_SEPARATOR);
				MeasurementType measurementType = null;
				if (tags.Length > 0) {
					measurementType = SharedData.GetMeasurementTypeByID (tags [0]);
				}
				// Passing false asks for an actual data point rather than an interpolated one.
				TrackerHitResult result = series.GetNearestPoint (position, false);
				if (result != null) {
					// Rejects points farther away than DELTA_MAX times density, for example 10
					// pixels at density 1.
					if (result.Position.DistanceTo (position) < DELTA_MAX * displayDensity) {
						DataPoint point = result.DataPoint;
						DateTime measuredOn = DateTimeAxis.ToDateTime (point.X);
						// Converts the Y coordinate from double back to decimal for the callback.
						decimal value = Convert.ToDecimal(point.Y);
						Logger.Info ("DataPoint: {0} {1}",measuredOn, value);
						if (touchHandler != null) {
							// measurementType may be null if SharedData does not find the id.
							touchHandler.Invoke(measuredOn, value, measurementType);
						}
					}
				}
			}
		}

	}
}
