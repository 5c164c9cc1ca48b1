=== Description ===
A crow.
Caw. >>follow: nobody, ash >>show: nowhere >>resetDesc: nowhere >>aside: nowhere
Still here.
You roll {RANDOM(1, 6)}.
-> END
