// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types (namespace CodeStage.AntiCheat.ObscuredTypes): a small
// working replacement that keeps the value XOR-ed with a key (a new key for each value stored). The scripts import
// the namespace (one shop script) but use none of its types, so it holds only ObscuredInt.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		static int nextKey = 444444;
		readonly int currentKey;
		readonly int hiddenValue;

		ObscuredInt(int value)
		{
			nextKey = unchecked(nextKey * 1103515245 + 12345);
			currentKey = nextKey;
			hiddenValue = value ^ currentKey;
		}

		int Value { get { return hiddenValue ^ currentKey; } }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.Value; }

		public bool Equals(ObscuredInt other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
	}
}
