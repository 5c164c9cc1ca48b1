VAR met = false
=== Description ===
{met:The heron knows you.|A heron stands in the reeds.}
It tilts its head.
* Ask about the well
  The well is dry.
* Ask about the fish
  The fish are gone.
* >>default
  It flies off.
- ~ met = true
-> END
