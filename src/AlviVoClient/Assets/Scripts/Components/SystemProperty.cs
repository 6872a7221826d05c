/*
 * Lazily created, process-wide holder for system values such as timers and the gem costs of single
 * and ten-pull summons. Its constructors are protected, so callers reach it only through
 * SharedSystemProperty.
 */
using System;

using UnityEngine;
using SimpleJSON;

public class SystemProperty 
{
	protected static SystemProperty sharedSystemProperty = null;

	public System.TimeSpan AP_Timer;
	public System.TimeSpan BP_Timer;
	public Int32 SummonGem_one = 5;
	public Int32 SummonGem_ten = 50;
	

	public static SystemProperty SharedSystemProperty
	{
		get
		{
			if (sharedSystemProperty == null)
			{
				sharedSystemProperty = new SystemProperty();
			}
			return sharedSystemProperty;
		}
	}

	protected SystemProperty()
	{
	}

	protected SystemProperty(JSONNode systemJson)
	{
	}
}
