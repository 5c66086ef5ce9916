/*
 * Maps each coin enum to a value by ordinal; each typeValues array lines up with its enum, with
 * Bonus and Max worth 0.
 */
using UnityEngine;

[System.Serializable]
public sealed class CoinType {
	
	public static int[] typeValues = { 1, 5, 10, 25, 0, 50, 100, 0 };
	
	public enum type {
		Penny,
		Nickel,
		Dime,
		Quarter,
		Bonus,
		HalfDollar,
		Dollar,
		Max
	}
}

public sealed class EuroCoinType{

	public static int[] typeValues = { 1, 2, 5, 10, 0, 20, 50, 100, 0 };
		public enum type {
		Ecent,
		Etwo,
		Enickel,
		Edime,
		Bonus,
		Etwenty,
		Efifty,
		Euro,
		Max
	}
}
