=== Description ===
A clearing ringed with birches.
Sunlight pools on the moss.
+ Go back to the clearing
  You follow the path back through the trees. >>move: Clearing
  The clearing is as quiet as you left it.
  -> END
+ Listen to the leaves
  The birches whisper something you can't make out.
  -> END
