/*
 * Serializable attribute type and value pair; inspector limits value to -1000..1000.
 */
using System;
using UnityEngine;

namespace Client.Game.Attributes
{
	[Serializable]
	public class AttributeValue
	{
		public AttributeType attributeType;
		[Range(-1000, 1000)] public float value;
	}
}
