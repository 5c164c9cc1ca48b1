=== Description ===
A bell.
Ding. >>audio: bell, Clearing, 0.5 >>audioParam: Hum, -10, 0
Open. >>load: Cave
Shut. >>unload: Cave
-> END
