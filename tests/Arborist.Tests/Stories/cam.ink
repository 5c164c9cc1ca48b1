=== Description ===
A tall stone.
Look back. >>lookAt: Home >>size: large >>background: night
Look ahead. >>look: Home, 0.2 >>unfocus
Aside. >>aside: pond, Side
Done. >>focus: pond
-> END
=== Side ===
A ripple.
-> END
