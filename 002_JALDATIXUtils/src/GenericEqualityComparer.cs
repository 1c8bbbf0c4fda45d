/*
 * Builds an IEqualityComparer from two delegates, one for equality and one for hashing. Items that
 * are equal must get equal hashes for hash sets to work.
 */
using System;
using System.Collections.Generic;

namespace JALDATIX.Utils
{
	public class GenericEqualityComparer<T> : IEqualityComparer<T>
	{
		private Func<T, T, bool> m_Compare;

		private Func<T, int> m_Hash;

		public GenericEqualityComparer(Func<T, T, bool> cmp, Func<T, int> hash)
		{
			m_Compare = cmp;
			m_Hash = hash;
		}

		public bool Equals(T x, T y)
		{
			return m_Compare(x, y);
		}

		public int GetHashCode(T obj)
		{
			return m_Hash(obj);
		}
	}
}
