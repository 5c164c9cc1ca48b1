=== Description ===
Dusk.
Night falls. >>fadeOut >>setTitle: Two >>wait: 2 >>fadeIn
Hidden. >>hide: pond >>event: bell >>resetSaves >>resetDesc: Home
Shown. >>show: pond >>deferDesc: this >>unfocus
-> END
