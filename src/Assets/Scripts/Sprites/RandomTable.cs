/*
 * Builds a fixed byte table from a seed string and draws integers from it per named key.
 * RenewTable expands the seed's ASCII bytes with R4 and joins the outputs of R1, R2 and R3. It
 * then reorders the result through S1, S2 and S3 and caps it at 4096 bytes. Next keeps one cursor
 * per key in map, advancing one byte per call and reading four bytes as an Int32. The same seed
 * and the same call order per key therefore give the same numbers. The parameterless constructor
 * seeds from the bundle identifier, and RealTable reseeds from a time-seeded System.Random.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using AnimationOrTween;
using Extension;

public class RandomTable
{
	public RandomTable() : this(UnityEngine.Application.bundleIdentifier)
	{
	}
	public readonly static string RT_KEY_PUSHBLOCK = "PushBlock";
	public readonly static string RT_KEY_AFFECT = "Affect";
	public readonly static string RT_KEY_SWAPBLOCK = "SwapBlock";
	public readonly static string RT_KEY_ATTACK = "Attack";
	public readonly static string RT_KEY_HIT = "Hit";
	public readonly static string RT_KEY_MISS = "Miss";
	public string source = string.Empty;
	public string base64 = string.Empty;
	public byte[] table = new byte[0];
	/// <summary>
	/// This holds one read cursor per key, created on that key's first Next call.
	/// </summary>
	public Dictionary<string, int> map = new Dictionary<string, int>();
	public RandomTable(string source)
	{
		this.RenewTable(source);
	}
	public void RenewTable(string source)
	{
		// ASCII encoding turns any non-ASCII character into '?' before the table is built.
		byte[] bin = System.Text.Encoding.ASCII.GetBytes(source);
		this.RenewTable(bin);
	}

	public void RenewTable(byte[] binary)
	{
		this.source = System.Text.Encoding.ASCII.GetString(binary);
		this.base64 = System.Convert.ToBase64String(binary);
		// R4 emits four bytes per four-byte window, so a seed of length L gives 4*(L-3) bytes. A
		// 10-byte seed gives 28. A seed shorter than four bytes gives nothing, which leaves the
		// table empty.
		byte[] n = new List<byte>(this.R4(binary)).ToArray();
		List<byte> ran = new List<byte>();
		// R1 and R2 each yield one byte fewer than n, and R3 yields three fewer. Continuing the
		// example, 27+27+25 = 79 bytes.
		ran.AddRange(this.R1(n));
		ran.AddRange(RandomTable.R2(n));
		ran.AddRange(RandomTable.R3(n));
		List<byte> stable = new List<byte>();
		// S1 and S3 keep the count. S2 outputs an even count and drops the middle byte when the
		// input is odd, so 79 becomes 78.
		stable.AddRange(this.S3(this.S2(this.S1(ran))));
		if (stable.Count > 4096) {
			stable.RemoveRange(4096, stable.Count - 4096);
		}
		this.table = stable.ToArray();
	}
	public void RealTable()
	{
		System.Random gen = new System.Random ((int)
														(Utility.CurrentUnixTime (false, true) % int.MaxValue));
		byte[] bin = new byte[256];
		gen.NextBytes(bin);
		// ASCII decoding maps bytes above 127 to '?', so those random bytes all collapse to the
		// same value.
		this.RenewTable(System.Text.Encoding.ASCII.GetString(bin));
	}
	/// <summary>
	/// Each byte is XORed with the complement of the next. For example, 0x0F with 0xF0: ~0xF0
	/// truncates to 0x0F, and 0x0F ^ 0x0F gives 0x00.
	/// </summary>
	private IEnumerable<byte> R1(byte[] bin)
	{
		for (int i = 0; i < bin.Length - 1; i ++)
		{
			byte head = bin[i];
			byte tail = bin[i + 1];
			yield return (byte)(head ^ ~tail);
		}
	}
	/// <summary>
	/// This takes the low nibble from each byte and the high nibble from the next. For example,
	/// 0x0F then 0xF0 gives 0xFF.
	/// </summary>
	private static IEnumerable<byte> R2(byte[] bin)
	{
		for (int i = 0; i < bin.Length - 1; i ++)
		{
			byte head = bin[i];
			byte tail = bin[i + 1];
			yield return (byte)((head & 0x0f) | (tail & 0xf0));
		}
	}
	/// <summary>
	/// This takes even bits (mask 0x55) from a and c and odd bits (mask 0xaa) from b and d, then
	/// XORs the two mixed bytes.
	/// </summary>
	private static IEnumerable<byte> R3(byte[] bin)
	{
		for (int i = 0; i < bin.Length - 3; i ++)
		{
			int a = bin[i + 0];
			int b = bin[i + 1];
			int c = bin[i + 2];
			int d = bin[i + 3];
			yield return (byte)(((a & 0x55) | (b & 0xaa)) ^ ((c & 0x55) | (d & 0xaa)));
		}
	}
	private IEnumerable<byte> R4(byte[] bin)
	{
		for (int i = 0; i < bin.Length - 3; i ++)
		{
			int a = bin[i + 0];
			int b = bin[i + 1];
			int c = bin[i + 2];
			int d = bin[i + 3];
			int val = 0;
			// ~b is negative, so each product is masked to its low 16 bits before the two halves
			// are packed into val. The shift can set the sign bit, but every extracted byte is
			// masked to 8 bits.
			val = (((a * ~b) & 0xffff) << 16) | ((c * ~d) & 0xffff);
			yield return (byte)((val >> 24) & 0xff);
			yield return (byte)((val >> 16) & 0xff);
			yield return (byte)((val >> 8) & 0xff);
			yield return (byte)((val >> 0) & 0xff);
		}
	}
	/// <summary>
	/// The input is enumerated twice, so it must give the same sequence each time. The output is
	/// the even positions first, then the odd ones: [a,b,c,d,e] becomes [a,c,e,b,d].
	/// </summary>
	private IEnumerable<byte> S1(IEnumerable<byte> bin)
	{
		int i = 0;
		foreach (byte b in bin)
		{
			if ((i & 1) == 0)
				yield return b;
			i ++;
		}
		i = 0;
		foreach (byte b in bin)
		{
			if ((i & 1) == 1)
				yield return b;
			i ++;
		}
	}
	/// <summary>
	/// This pairs bytes from both ends and alternates their order. For example, [1,2,3,4,5,6]
	/// becomes [6,1,2,5,4,3].
	/// </summary>
	private IEnumerable<byte> S2(IEnumerable<byte> bin)
	{
		List<byte> list = new List<byte>(bin);
		int half = list.Count / 2;
		for (int i = 0; i < half; i ++)
		{
			byte h = list[i];
			byte t = list[list.Count - i - 1];
			if (i % 2 == 0)
			{
				yield return t;
				yield return h;
			} else
			{
				yield return h;
				yield return t;
			}
		}
	}
	/// <summary>
	/// In one pass, wherever two neighbours are equal, the second is swapped with the byte after
	/// it.
	/// </summary>
	private IEnumerable<byte> S3(IEnumerable<byte> bin)
	{
		List<byte> list = new List<byte> (bin);
		for (int i = 0; i < list.Count - 2; i ++)
		{
			if (list[i] == list[i + 1])
			{
				byte tmp = list[i + 1];
				list[i + 1] = list[i + 2];
				list[i + 2] = tmp;
			}
		}
		return list;
	}
	/// <summary>
	/// A new key's cursor starts at the XOR of its ASCII bytes, or 0 for an empty key. The cursor
	/// moves before reading, so the first empty-key read is at offset 1. Once it passes length-4 it
	/// resets to 0, keeping the four-byte read inside the table.
	/// </summary>
	public int Next(string key = "")
	{
		if (!this.map.ContainsKey(key))
		{
			int seed = 0;
			if (!string.IsNullOrEmpty (key))
			{
				foreach (byte b in System.Text.Encoding.ASCII.GetBytes(key))
				{
					seed = seed ^ b;
				}
			}
			this.map[key] = seed;
		}
		int tsize = this.table.Length;
		int i = this.map[key] + 1;
		this.map [key] = i;
		if (i > tsize - 4)
		{
			this.map [key] = 0;
		}
        return Mathf.Abs(BitConverter.ToInt32(this.table, this.map[key]));
	}
	public int Next(int max, string key = "")
	{
		// This returns a value from 0 to max-1, or 0 when max is not positive. In the zero case
		// the cursor does not advance.
		return max > 0 ? (this.Next(key) % max) : 0;
	}
	public int Next(int min, int max, string key = "")
	{
		// For max above min the result lies in min to max-1. For example, min 2 and max 5 gives
		// Next % 3 + 2, a value from 2 to 4.
		return this.Next(key) % (max - min) + min;
	}
	public T Next<T>(List<T> list, string key = "", T @default = default(T))
	{
		if (list.Count > 0)
		{
			int select = this.Next(list.Count, key);
			return list[select];
		}
		return @default;
	}
	/// <summary>
	/// Two draws advance the cursor by two. The smaller is divided by the larger, so the result
	/// lies between 0 and 1.
	/// </summary>
	public double NextDouble(string key = "")
	{
        double src = Mathf.Abs(this.Next(key));
        double dst = Mathf.Abs(this.Next(key));
		if (src.CompareTo(dst) >= 0)
		{
			return dst / src;
		}
        return src / dst;
	}
}
