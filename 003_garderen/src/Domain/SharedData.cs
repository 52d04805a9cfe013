/*
 * Process-wide lists of measurement categories, types and ranges, with lookups over them;
 * Measurement.Save reads Ranges from here. The lists start empty and the getters always return the
 * same list objects, so their contents change only through those lists. The single-item lookups
 * scan in order and return the first match or null. The list lookups return a new list, which is
 * empty when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace garderen.Domain
{
	public static class SharedData
	{
		private static List<MeasurementCategory> _measurementCategories = new List<MeasurementCategory>();
		public static List<MeasurementCategory> MeasurementCategories { get { return _measurementCategories; } }

		private static List<MeasurementType> _measurementTypes = new List<MeasurementType>();
		public static List<MeasurementType> MeasurementTypes { get { return _measurementTypes; } }

		private static List<Range> _ranges = new List<Range>();
		public static List<Range> Ranges { get { return _ranges; } }

		/// <summary>
		/// Matches the category by DomainBase equality, so by id when both ids are set; every type
		/// in the list must have a category, or the scan throws.
		/// </summary>
		public static List<MeasurementType> GetMeasurementTypesByCategory(MeasurementCategory category)
		{
			var measurementTypes = new List<MeasurementType>();
			foreach (var measurementType in MeasurementTypes)
			{
				if (measurementType.MeasurementCategory.Equals(category))
				{
					measurementTypes.Add(measurementType);
				}
			}
			return measurementTypes;
		}

		/// <summary>
		/// Matches the id exactly and case-sensitively, returning the first such type or null.
		/// </summary>
		public static MeasurementType GetMeasurementTypeByID(string id)
		{
			foreach (var measurementType in MeasurementTypes)
			{
				if (measurementType.Id.Equals(id))
				{
					return measurementType;
				}
			}
			return null;
		}

		/// <summary>
		/// Scalar here means not calculated, so this method and the next split a category's types
		/// into two disjoint lists.
		/// </summary>
		public static List<MeasurementType> GetScalarMeasurementTypesByCategory(MeasurementCategory category)
		{
			var measurementTypes = new List<MeasurementType>();
			foreach (var measurementType in MeasurementTypes)
			{
				if (measurementType.MeasurementCategory.Equals(category) && !measurementType.IsCalculated())
				{
					measurementTypes.Add(measurementType);
				}
			}
			return measurementTypes;
		}

		public static List<MeasurementType> GetCalculatedMeasurementTypesByCategory(MeasurementCategory category)
		{
			var measurementTypes = new List<MeasurementType>();
			foreach (var measurementType in MeasurementTypes)
			{
				if (measurementType.MeasurementCategory.Equals(category) && measurementType.IsCalculated())
				{
					measurementTypes.Add(measurementType);
				}
			}
			return measurementTypes;
		}

		/// <summary>
		/// Matches the name case-sensitively and returns the first category with it, or null.
		/// </summary>
		public static MeasurementCategory GetMeasurementCategoryByName(string name)
		{
			foreach (var measurementCategory in MeasurementCategories)
			{
				if (measurementCategory.Name.Equals(name))
				{
					return measurementCategory;
				}
			}
			return null;
		}

		/// <summary>
		/// Requires both the exact name and an equal category, so a type with the same name in
		/// another category is not returned.
		/// </summary>
		public static MeasurementType GetMeasurementTypeByName(string name, MeasurementCategory measurementCategory)
		{
			foreach (var measurementType in MeasurementTypes)
			{
				if (measurementType.Name.Equals(name) && measurementType.MeasurementCategory.Equals(measurementCategory))
				{
					return measurementType;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first normal item of the first range for this type that has one, whereas
		/// GetNormalThresholds in Measurement keeps the last normal item it reads.
		/// </summary>
		public static RangeItem GetNormalRangeItem(MeasurementType measurementType)
		{
			foreach (var range in Ranges)
			{
				if (range.MeasurementType.Equals(measurementType))
				{
					foreach (var rangeItem in range.RangeItems)
					{
						if (rangeItem.IsNormal())
						{
							return rangeItem;
						}
					}
				}
			}
			return null;
		}
	}
}
