/*
 * Holds one coin's state and denomination, reading its value from the CoinType or EuroCoinType
 * table, and at start may swap its sprite for an alternate one.
 */
using UnityEngine;
using System;
using Solmerio;

[RequireComponent(typeof(tk2dSprite))]
public class Coin : MonoBehaviour {
	
	// coin state
	public CoinState state;
	
	// coin value
	public CoinType.type type;
	public EuroCoinType.type Etype;
	public bool coinCanBeTouched;
	
	/// <summary>
	/// Indexes by the enum's ordinal, so Quarter (3) gives 25.
	/// </summary>
	public int CoinValue {
		get { return CoinType.typeValues[(int) type]; }
	}

	public int EuroCoinValue {

		get{ return EuroCoinType.typeValues[(int) Etype]; }
	}
	
	void Start() {
		coinCanBeTouched = true;

		// 50% chance to get a foreign coin
		int coinID = GetComponent<tk2dSprite> ().spriteId;
		// Integer Random.Range excludes its upper bound, so the roll is 0 or 1, a one-in-two
		// chance. Sprite 4 and ids not listed keep their sprite.
		if( coinID != 4 && UnityEngine.Random.Range( 0, 2 ) == 1){
			if(coinID == 2 )
				GetComponent<tk2dSprite> ().spriteId = 5;
			else if(coinID == 1 )
				GetComponent<tk2dSprite> ().spriteId = 7;
			else if(coinID == 0 )
				GetComponent<tk2dSprite> ().spriteId = 8;
			else if(coinID == 3 )
				GetComponent<tk2dSprite> ().spriteId = 6;
			else if(coinID == 9 )
				GetComponent<tk2dSprite> ().spriteId = 10;
			else if(coinID == 12 )
				GetComponent<tk2dSprite> ().spriteId = 11;
		}
	}
	
	void Update() {
	}

	// Hover over.
	void OnMouseEnter( ) {
	}
	
	// Hover out.
	void OnMouseExit( ) {
	}
}
