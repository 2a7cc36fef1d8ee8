/*
 * Computes attribute values from items and effects. Each attribute has a base value, a summed
 * relative fraction and a summed absolute amount, and every change recomputes a cached result as
 * base + base × relative + absolute; e.g. base 100, relative 0.2 and absolute 5 give 125. Smart
 * modifiers are kept apart and only added at read time by GetCalculatedValue. A base entry must
 * exist before relative or absolute modifiers for that type are added or removed, which
 * AddModifiers and RemoveModifiers ensure by handling base values first.
 */
using System;
using System.Collections.Generic;

namespace Client.Game.Attributes
{
	class AttributesContainer
	{
		/// <summary>
		/// Compares the enum values directly and hashes each as its byte cast, for the dictionaries
		/// below.
		/// </summary>
		private struct AttributeTypeComparer : IEqualityComparer<AttributeType>
		{
			public bool Equals(AttributeType x, AttributeType y)
			{
				return x == y;
			}

			public int GetHashCode(AttributeType obj)
			{
				return (byte)obj;
			}
		}

		protected readonly Dictionary<AttributeType, float> baseAttributes = new Dictionary<AttributeType, float>(new AttributeTypeComparer());
		/// <summary>
		/// Sums of fractions, so +20% is stored as 0.2.
		/// </summary>
		private readonly Dictionary<AttributeType, float> relativeModifiers = new Dictionary<AttributeType, float>(new AttributeTypeComparer());
		private readonly Dictionary<AttributeType, float> absoluteModifiers = new Dictionary<AttributeType, float>(new AttributeTypeComparer());
		private readonly Dictionary<AttributeType, float> resultAttributes = new Dictionary<AttributeType, float>(new AttributeTypeComparer());
		/// <summary>
		/// Kept as lists so each modifier object can be removed on its own; their values are read
		/// at every call.
		/// </summary>
		private readonly Dictionary<AttributeType, List<SmartModifier>> smartModifiers = new Dictionary<AttributeType, List<SmartModifier>>(new AttributeTypeComparer());

		internal float GetCalculatedValueWithoutSmartModifier(AttributeType attributeType)
		{
			// Throws KeyNotFoundException from the dictionary when the type has no result yet, and
			// ignores smart modifiers.
			return resultAttributes[attributeType];
		}

		internal float GetCalculatedValue(AttributeType attributeType)
		{
			if (!resultAttributes.TryGetValue(attributeType, out float value))
			{
				throw new Exception($"Could not find attribute by type: {attributeType}");
			}

			// Smart modifiers are summed at each call, e.g. result 125 with modifiers 10 and -3
			// returns 132.
			if (smartModifiers.TryGetValue(attributeType, out List<SmartModifier> modifiers))
			{
				float modifierSum = 0;
				foreach (var m in modifiers)
				{
					modifierSum += m.value;
				}
				return modifierSum + value;
			}

			return value;
		}

		internal void AddModifiers(Items.ItemData data, float multiplier = 1f)
		{
			// Base values come first because relative and absolute modifiers throw when their type
			// has no base entry.
			if (data.baseAttributeValues != null && data.baseAttributeValues.Length != 0)
			{
				foreach (var attribute in data.baseAttributeValues)
				{
					AddBaseAttributeValue(attribute.attributeType, attribute.value * multiplier);
				}
			}
			if (data.relativeModifiers != null && data.relativeModifiers.Length != 0)
			{
				foreach (var modifier in data.relativeModifiers)
				{
					// Percent values become fractions and are scaled; e.g. 20 with multiplier 0.5
					// adds 0.1.
					AddRelativeModifier(modifier.attributeType, modifier.value / 100f * multiplier);
				}
			}
			if (data.absoluteModifiers != null && data.absoluteModifiers.Length != 0)
			{
				foreach (var modifier in data.absoluteModifiers)
				{
					AddAbsoluteModifier(modifier.attributeType, modifier.value * multiplier);
				}
			}
		}

		/// <summary>
		/// Takes the multiplier the item was added with, so nothing of it remains. Removal order
		/// matches AddModifiers, so base values are still present when modifiers are removed.
		/// </summary>
		internal void RemoveModifiers(Items.ItemData data, float multiplier = 1f)
		{
			if (data.baseAttributeValues != null && data.baseAttributeValues.Length != 0)
			{
				foreach (var attribute in data.baseAttributeValues)
				{
					RemoveBaseAttributeValue(attribute.attributeType, attribute.value * multiplier);
				}
			}
			if (data.relativeModifiers != null && data.relativeModifiers.Length != 0)
			{
				foreach (var modifier in data.relativeModifiers)
				{
					RemoveRelativeModifier(modifier.attributeType, modifier.value / 100 * multiplier);
				}
			}
			if (data.absoluteModifiers != null && data.absoluteModifiers.Length != 0)
			{
				foreach (var modifier in data.absoluteModifiers)
				{
					RemoveAbsoluteModifier(modifier.attributeType, modifier.value * multiplier);
				}
			}
		}

		internal void AddBaseAttributeValue(AttributeType attributeType, float value)
		{
			// A missing base starts at 0, so the first item creates the entry.
			if (!baseAttributes.TryGetValue(attributeType, out var baseValue))
			{
				baseValue = 0;
			}
			baseValue += value;
			baseAttributes[attributeType] = baseValue;

			if (!relativeModifiers.TryGetValue(attributeType, out var relativeModifier))
			{
				relativeModifier = 0;
			}

			if (!absoluteModifiers.TryGetValue(attributeType, out var absoluteModifier))
			{
				absoluteModifier = 0;
			}

			// Recomputed with whatever modifiers already exist for the type, missing ones counting
			// as 0.
			resultAttributes[attributeType] = baseValue + (baseValue * relativeModifier) + absoluteModifier;
		}

		internal void RemoveBaseAttributeValue(AttributeType attributeType, float value)
		{
			if (!baseAttributes.TryGetValue(attributeType, out var baseValue))
			{
				baseValue = 0;
			}
			baseValue -= value;
			// The entry is kept even when it falls to 0, so modifiers can still be removed after
			// the base.
			baseAttributes[attributeType] = baseValue;

			if (!relativeModifiers.TryGetValue(attributeType, out var relativeModifier))
			{
				relativeModifier = 0;
			}

			if (!absoluteModifiers.TryGetValue(attributeType, out var absoluteModifier))
			{
				absoluteModifier = 0;
			}

			resultAttributes[attributeType] = baseValue + (baseValue * relativeModifier) + absoluteModifier;
		}

		internal void Clear()
		{
			// Smart modifiers are cleared too, so they must be added again afterwards.
			baseAttributes.Clear();
			resultAttributes.Clear();
			relativeModifiers.Clear();
			absoluteModifiers.Clear();
			smartModifiers.Clear();
		}

		internal void AddSmartModifier(AttributeType attributeType, SmartModifier smartModifier)
		{
			if (!smartModifiers.TryGetValue(attributeType, out var modifiers))
			{
				modifiers = new List<SmartModifier>();
				smartModifiers.Add(attributeType, modifiers);
			}

			// Duplicates are found with list equality and rejected with an exception.
			if (modifiers.Contains(smartModifier))
			{
				throw new InvalidOperationException("SmartModifier already exists!");
			}

			modifiers.Add(smartModifier);
		}

		internal void RemoveSmartModifier(AttributeType attributeType, SmartModifier smartModifier)
		{
			// Throws KeyNotFoundException if no smart modifier was ever added for the type, and
			// InvalidOperationException if this one is absent.
			if (!smartModifiers[attributeType].Remove(smartModifier))
			{
				throw new InvalidOperationException("SmartModifier not found!");
			}
		}

		private void AddRelativeModifier(AttributeType attributeType, float modifierValue)
		{
			// Requires a base entry, even one at 0; with base 0 the relative modifier adds nothing
			// to the result.
			if (!baseAttributes.TryGetValue(attributeType, out var baseValue))
			{
				throw new Exception($"Could not find attribute by type: {attributeType}");
			}

			if (!relativeModifiers.TryGetValue(attributeType, out var relativeModifier))
			{
				relativeModifier = 0;
			}
			relativeModifier += modifierValue;
			relativeModifiers[attributeType] = relativeModifier;

			if (!absoluteModifiers.TryGetValue(attributeType, out var absoluteModifier))
			{
				absoluteModifier = 0;
			}

			resultAttributes[attributeType] = baseValue + (baseValue * relativeModifier) + absoluteModifier;
		}

		private void RemoveRelativeModifier(AttributeType attributeType, float modifierValue)
		{
			if (!baseAttributes.TryGetValue(attributeType, out var baseValue))
			{
				throw new Exception($"Could not find attribute by type: {attributeType}");
			}

			if (!relativeModifiers.TryGetValue(attributeType, out var relativeModifier))
			{
				relativeModifier = 0;
			}
			// The subtraction undoes a matching add, so the result returns to what it was before
			// that add.
			relativeModifier -= modifierValue;
			relativeModifiers[attributeType] = relativeModifier;

			if (!absoluteModifiers.TryGetValue(attributeType, out var absoluteModifier))
			{
				absoluteModifier = 0;
			}

			resultAttributes[attributeType] = baseValue + (baseValue * relativeModifier) + absoluteModifier;
		}

		/// <summary>
		/// Adds a flat amount applied after the relative scaling.
		/// </summary>
		private void AddAbsoluteModifier(AttributeType attributeType, float modifierValue)
		{
			if (!baseAttributes.TryGetValue(attributeType, out var baseValue))
			{
				throw new Exception($"Could not find attribute by type: {attributeType}");
			}

			// Requires a base entry like the relative path; the amount joins the sum unscaled by
			// the base.
			if (!absoluteModifiers.TryGetValue(attributeType, out var absoluteModifier))
			{
				absoluteModifier = 0;
			}
			absoluteModifier += modifierValue;
			absoluteModifiers[attributeType] = absoluteModifier;

			if (!relativeModifiers.TryGetValue(attributeType, out var relativeModifier))
			{
				relativeModifier = 0;
			}

			resultAttributes[attributeType] = baseValue + (baseValue * relativeModifier) + absoluteModifier;
		}

		private void RemoveAbsoluteModifier(AttributeType attributeType, float modifierValue)
		{
			// Throws without a base entry; otherwise subtracts from the summed amount and
			// recomputes the result.
			if (!baseAttributes.TryGetValue(attributeType, out var baseValue))
			{
				throw new Exception($"Could not find attribute by type: {attributeType}");
			}

			if (!absoluteModifiers.TryGetValue(attributeType, out var absoluteModifier))
			{
				absoluteModifier = 0;
			}
			absoluteModifier -= modifierValue;
			absoluteModifiers[attributeType] = absoluteModifier;

			if (!relativeModifiers.TryGetValue(attributeType, out var relativeModifier))
			{
				relativeModifier = 0;
			}

			resultAttributes[attributeType] = baseValue + (baseValue * relativeModifier) + absoluteModifier;
		}
	}
}
