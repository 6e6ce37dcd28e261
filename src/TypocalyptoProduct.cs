/// <summary>
/// Declares thirty product cases with implicit values counted from 0 in declaration order, so
/// unlock_gate is 4 and coins is 29; inserting or reordering members shifts every later number.
/// </summary>
public enum TypocalyptoProduct { coins_1, coins_2, coins_3, coins_4, unlock_gate, coins_5, coins_6, coins_2_discount50, coins_3_discount20, coins_3_discount40, coins_3_discount60, coins_4_discount20, coins_4_discount30, coins_4_discount40, coins_4_discount50, coins_4_discount60, coins_4_discount70, coins_5_discount20, coins_5_discount30, coins_5_discount40, coins_5_discount50, coins_5_discount60, coins_5_discount70, coins_6_discount20, coins_6_discount30, coins_6_discount40, coins_6_discount50, coins_6_discount60, coins_6_discount70, coins };
