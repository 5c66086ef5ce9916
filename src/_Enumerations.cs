/// <summary>
/// Coin, coin-state and achievement-level enums whose members number from zero in declaration
/// order, so COIN_DIME is 0 and COIN_EURO is 19.
/// </summary>
public enum CoinSprite { COIN_DIME, COIN_NICKEL, COIN_PENNY, COIN_QUARTER, COIN_BONUS, COIN_PENNY_HEAD, COIN_QUARTER_HEAD, COIN_NICKEL_HEAD, COIN_DIME_HEAD, COIN_HALF_DOLLAR, COIN_HALF_DOLLAR_HEAD, COIN_DOLLAR_HEAD, COIN_DOLLAR, COIN_EURO_CENT, COIN_EURO_TWO_CENT, COIN_EURO_NICKEL, COIN_EURO_DIME, COIN_EURO_TWENTY, COIN_EURO_FIFTY, COIN_EURO }
public enum CoinState { STATE_NORMAL, STATE_SHINY, STATE_TIME }
/// <summary>
/// LEVEL_BLANK is 0, and the bronze, silver and gold tiers follow as 1 through 9.
/// </summary>
public enum AchievementLevel { LEVEL_BLANK, LEVEL_BRONZE_1, LEVEL_BRONZE_2, LEVEL_BRONZE_3, LEVEL_SILVER_1, LEVEL_SILVER_2, LEVEL_SILVER_3, LEVEL_GOLD_1, LEVEL_GOLD_2, LEVEL_GOLD_3 }
