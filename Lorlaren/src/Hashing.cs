/*
 * Computes hash codes for primitive values and strings by fixed arithmetic instead of the
 * runtime's GetHashCode, so the same inputs give the same result on every run.
 * CreateStableHashCode folds a sequence into one int and sends each element, by its runtime type,
 * to the matching per-type extension method. Chars and strings are lowercased first, so letter
 * case does not change the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren
{
	public static class Hashing
	{
		/// <summary>
		/// This differs from GetHashCode in that the value returned from this method will
		/// always be the same, yet GetHashCode can return different values between runs of
		/// the same application.  If you persist anything with hash codes, it must return
		/// the save value between runs of the application.
		/// </summary>
		public static int CreateStableHashCode(IEnumerable<object> attributes)
		{
			// A null sequence gives 0, while an empty sequence gives 17.
			if (attributes == null)
			{
				return 0;
			}

			// Each element is folded in as hash * 29 + elementHash, so order matters; for example,
			// [true] gives 17 * 29 + 1 = 494.
			int hash = 17;
			foreach (var value in attributes)
			{
				if (value != null)
				{
					if (value is bool)
					{
						hash = hash * 29 + GetStableHashCode((bool)value);
						continue;
					}

					if (value is byte)
					{
						hash = hash * 29 + GetStableHashCode((byte)value);
						continue;
					}

					if (value is sbyte)
					{
						hash = hash * 29 + GetStableHashCode((sbyte)value);
						continue;
					}

					if (value is char)
					{
						hash = hash * 29 + GetStableHashCode(Char.ToLower((char)value));
						continue;
					}

					if (value is decimal)
					{
						hash = hash * 29 + GetStableHashCode((decimal)value);
						continue;
					}

					if (value is double)
					{
						hash = hash * 29 + GetStableHashCode((double)value);
						continue;
					}

					if (value is float)
					{
						hash = hash * 29 + GetStableHashCode((float)value);
						continue;
					}

					if (value is int)
					{
						hash = hash * 29 + GetStableHashCode((int)value);
						continue;
					}

					if (value is uint)
					{
						hash = hash * 29 + GetStableHashCode((uint)value);
						continue;
					}

					if (value is long)
					{
						hash = hash * 29 + GetStableHashCode((long)value);
						continue;
					}

					if (value is ulong)
					{
						hash = hash * 29 + GetStableHashCode((ulong)value);
						continue;
					}

					if (value is short)
					{
						hash = hash * 29 + GetStableHashCode((short)value);
						continue;
					}

					if (value is ushort)
					{
						hash = hash * 29 + GetStableHashCode((ushort)value);
						continue;
					}

					if (value is string lstr)
					{
						hash = hash * 29 + GetStableHashCode(lstr.ToLower());
						continue;
					}

					// Any other non-null type, such as a Guid, throws.
					throw new InvalidCastException();
				}

				// A null element still multiplies the hash, so nulls change the result by
				// position; for example, [null] gives 493.
				hash = hash * 29;
			}

			return hash;
		}

		public static int GetStableHashCode(this bool b)
			=> b ? 1 : 0;

		public static int GetStableHashCode(this byte b)
			=> b;

		public static int GetStableHashCode(this sbyte b)
			=> b ^ (b << 8);

		public static int GetStableHashCode(this char c)
			=> c | (c << 16);

		public static int GetStableHashCode(this string str)
        {
			//http://stackoverflow.com/questions/10142106/calculating-the-hash-code-of-a-string-on-a-per-character-basis

			var hash1 = 5381;
			var hash2 = hash1;

			// Two DJB-style accumulators take the even-indexed and odd-indexed characters, and the
			// loop stops at the first '\0'.
			for (var i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
				hash1 = ((hash1 << 5) + hash1) ^ str[i];
				if (i == str.Length - 1 || str[i + 1] == '\0')
					break;
				hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
			}

			// The odd-position accumulator is scaled before adding, so swapping adjacent
			// characters changes the result.
			return hash1 + (hash2 * 1566083941);
		}

		public static unsafe int GetStableHashCode(this float num)
		{
			// Returning 0 here makes -0.0 and 0.0 hash alike, although their bit patterns differ.
			if (num == 0) return 0;
			return *((int *)&num);
		}

		/// <summary>
		/// The ushort cast keeps the low 16 bits without sign extension; for example, -1 becomes
		/// 0xFFFF | 0xFFFF0000, which is -1.
		/// </summary>
		public static int GetStableHashCode(this short num)
			=> ((ushort)num) | (num << 16);

		public static int GetStableHashCode(this long num)
			=> (int)num ^ ((int)(num >> 32));

		public static int GetStableHashCode(this ulong num)
			=> (int)num ^ ((int)(num >> 32));

		public static int GetStableHashCode(this ushort num)
			=> num;

		public static int GetStableHashCode(this int num)
			=> num;

		public static int GetStableHashCode(this uint num)
			=> (int)num;

		/// <summary>
		/// Decimals that round to the same double give the same hash.
		/// </summary>
		public static int GetStableHashCode(this decimal d)
			=> GetStableHashCode((double)d);

		public static unsafe int GetStableHashCode(this double num)
		{
			if (num == 0) return 0;
			var bits = *((long*)(&num));

			// The low and high 32 bits of the IEEE 754 pattern are XORed together.
			return (int)bits ^ ((int)(bits >> 32));
		}
	}
}
