=== Description ===
Paths cross here.
Cy appears. >>teleport: cy, Far
Bo tags along. >>follow: bo, ash >>move: Far
You are Cy now. >>switchChar: cy
-> END
