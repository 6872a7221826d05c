/*
 * Keeps a value as text in a container that holds a plain display copy, a salted copy, and an
 * XOR-masked ASCII byte copy. Setting Value appends the salt, advances the per-instance key by 13
 * and masks the bytes with it. Reading Value checks the plain copies against the stored length and
 * salt. On a mismatch it rebuilds both from the masked bytes, and it sets the static FindShark
 * flag if the decoded text differs from the salted copy. Typed subclasses for string, int, long,
 * float and double hide Value and convert through the base text with ToString and Parse.
 */
using UnityEngine;
public class DataContainer
{
	/// <summary>
	/// Single-byte XOR key; byte arithmetic wraps, so a key of 250 plus 13 becomes 7.
	/// </summary>
	byte eckey;
	/// <summary>
	/// Length of the unsalted display text, used to cut the salt off the decoded text during a
	/// rebuild.
	/// </summary>
	int length;
	string secret = string.Empty;
	string display = string.Empty;
	byte[] hidden = new byte[0];
	string salt = string.Empty;

	public DataContainer()
	{
		var rnd = new System.Random();
		// The upper bound of Next is exclusive, so every byte value 0 to 255 can be picked.
		eckey = (byte)rnd.Next(0, 256);
		// Four printable ASCII characters; Next(32, 126) excludes 126, so the codes run from 32 to
		// 125.
		salt = System.Text.Encoding.ASCII.GetString(new byte[] {
			(byte)rnd.Next(32, 126), (byte)rnd.Next(32, 126),
			(byte)rnd.Next(32, 126), (byte)rnd.Next(32, 126)
		});
		// Starts as "0", so the numeric getters can parse a container before a subclass stores its
		// own value.
		Value = "0";
	}

	/// <summary>
	/// Shared by all instances; the getter only ORs into it, so once true it stays true unless
	/// outside code resets it.
	/// </summary>
	public static bool FindShark = false;

	public string Value
	{
		get
		{
			// Rebuild when the display length has drifted from the stored length, or when the
			// salted copy no longer starts with the display text and ends with the salt.
			if (display.Length != length ||
				!secret.StartsWith(display) ||
				!secret.EndsWith(salt))
			{
				var reveal = new byte[hidden.Length];
				for (var i = 0; i < reveal.Length; i++)
				{
					reveal[i] = (byte)(hidden[i] ^ eckey);
				}

				var value = System.Text.Encoding.ASCII.GetString(reveal);
				// Compares the decoded bytes with the salted copy held in memory; any difference
				// sets the flag.
				FindShark |= !value.Equals(secret);

				secret = value;
				// Example: display "42" with salt "abcd" is stored as "42abcd"; Substring(0, 2)
				// gives back "42".
				display = value.Substring(0, length);
			}

			return display;
		}
		set
		{
			display = value;
			secret = value + salt;

			// ASCII encoding writes characters outside 0–127 as '?', so after a rebuild such text
			// comes back with '?' in their place.
			var pbuf = System.Text.Encoding.ASCII.GetBytes(secret);
			// The key moves before masking, so each write uses a new key, and the getter decodes
			// with this same updated key.
			eckey += 13; // 产生新的密钥
			for (var i = 0; i < pbuf.Length; i++)
			{
				pbuf[i] ^= eckey;
			}
			hidden = pbuf;

			length = value.Length;
		}
	}
	public override string ToString()
	{
		return Value;
	}

	public int Int32
	{
		get { return int.Parse(Value); }
	}

	public long Int64
	{
		get { return long.Parse(Value); }
	}

	public float Float
	{
		get { return float.Parse(Value); }
	}

	public double Double
	{
		get { return double.Parse(Value); }
	}

	/// <summary>
	/// Builds a new salt of len random printable characters (codes 32 to 125) and re-stores the
	/// current value under it.
	/// </summary>
	public void Salt(int len) {
		var rnd = new System.Random();
		var sbSalt = new byte[len];
		for (int i = 0; i < len; i++)
			sbSalt[i] = (byte)rnd.Next(32, 126);
		Salt(System.Text.Encoding.ASCII.GetString(sbSalt));
	}

	public void Salt(string s) {
		// Captures the current text, swaps the salt, then stores the text again so the salted and
		// masked copies carry the new salt.
		var v = Value;
		salt = s;
		Value = v;
	}

}

/// <summary>
/// String wrapper whose Value passes straight through to the base text, with implicit conversions
/// both ways.
/// </summary>
public class SecretString : DataContainer
{
	public SecretString() : this(string.Empty) { }
	public SecretString(string s)
	{
		Value = s;
	}

	new public string Value
	{
		get { return base.Value; }
		set { base.Value = value; }
	}
	/// <summary>
	/// Each conversion from a string builds a new instance with its own random key and salt.
	/// </summary>
	public static implicit operator SecretString(string s)
	{
		return new SecretString(s);
	}

	public static implicit operator string(SecretString secret)
	{
		return secret.Value;
	}
}

/// <summary>
/// Int wrapper that stores the number as decimal text in the base container and parses it back on
/// each read.
/// </summary>
public class SecretInt : DataContainer
{
	public SecretInt() : this(0) { }

	public SecretInt(int i)
	{
		Value = i;
	}

	new public int Value
	{
		get { return this.Int32; }
		set { base.Value = value.ToString(); }
	}
	public static implicit operator SecretInt(int i)
	{
		return new SecretInt(i);
	}

	public static implicit operator int(SecretInt secret)
	{
		return secret.Value;
	}

	/// <summary>
	/// Reads the number, writes number + 1 back into the same instance and returns it, so the
	/// masked copy is re-encoded under a new key.
	/// </summary>
	public static SecretInt operator++(SecretInt secret)
	{
		secret.Value++;
		return secret;
	}

	public static SecretInt operator--(SecretInt secret)
	{
		secret.Value--;
		return secret;
	}
}

/// <summary>
/// Long wrapper that works like SecretInt but parses with long.Parse.
/// </summary>
public class SecretLong : DataContainer
{
	public SecretLong() : this(0L) { }

	public SecretLong(long l)
	{
		Value = l;
	}

	new public long Value
	{
		get { return this.Int64; }
		set { base.Value = value.ToString(); }
	}
	public static implicit operator SecretLong(long l)
	{
		return new SecretLong(l);
	}

	public static implicit operator long(SecretLong secret)
	{
		return secret.Value;
	}

	/// <summary>
	/// Increments in place, like SecretInt's operator, and re-encodes the stored text.
	/// </summary>
	public static SecretLong operator++(SecretLong secret)
	{
		secret.Value++;
		return secret;
	}

	public static SecretLong operator--(SecretLong secret)
	{
		secret.Value--;
		return secret;
	}
}

/// <summary>
/// Float wrapper that stores float.ToString text and reads it back with float.Parse, both using the
/// current culture.
/// </summary>
public class SecretFloat : DataContainer
{
	public SecretFloat() : this(0f) { }
	public SecretFloat(float f)
	{
		Value = f;
	}

	new public float Value
	{
		get { return this.Float; }
		set { base.Value = value.ToString(); }
	}
	public static implicit operator SecretFloat(float f)
	{
		return new SecretFloat(f);
	}

	public static implicit operator float(SecretFloat secret)
	{
		return secret.Value;
	}
}

/// <summary>
/// Double wrapper that stores double.ToString text and reads it back with double.Parse, both using
/// the current culture.
/// </summary>
public class SecretDouble : DataContainer
{
	public SecretDouble() : this(0d) { }
	public SecretDouble(double d)
	{
		Value = d;
	}

	new public double Value
	{
		get { return this.Double; }
		set { base.Value = value.ToString(); }
	}
	public static implicit operator SecretDouble(double d)
	{
		return new SecretDouble(d);
	}

	public static implicit operator double(SecretDouble secret)
	{
		return secret.Value;
	}
}
