=== Description ===
An old stone well stands past the birches.
A frayed rope hangs into the dark.
+ Walk over to the well
  The grass is wet under your feet. >>move: Well
  You rest your hands on the cold stone rim.
  -> END
+ Call down into the well
  Your voice comes back to you, smaller.
  -> END
