VAR mood = ""
VAR player_coins = 0
VAR pond_depth = 0
=== Description ===
A {mood} heron, {player_coins} coins, {pond_depth} feet.
+ Pay it
  ~ player_coins = player_coins - 1
  ~ mood = "pleased"
  ~ pond_depth = 8
  Paid.
  -> END
