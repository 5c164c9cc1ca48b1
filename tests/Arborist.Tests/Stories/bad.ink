=== Description ===
A crow.
Caw. >>follow: nobody, ash >>show: nowhere >>resetDesc: nowhere >>aside: nowhere >>focus: stump >>aside: stump
Still here.
You roll {RANDOM(1, 6)}.
-> END
