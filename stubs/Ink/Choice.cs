// Stand-in for Ink's runtime (ink-engine-runtime), written for this project: it implements only what the
// project calls. A choice the story offers at a choice point.
using System.Collections.Generic;

namespace Ink.Runtime
{
    public class Choice
    {
        /// <summary>The choice's text: its start content followed by its choice-only ([bracketed]) content.</summary>
        public string text { get; set; }

        /// <summary>Position in Story.currentChoices; pass it to Story.ChooseChoiceIndex.</summary>
        public int index { get; set; }

        /// <summary>Path of the content that runs when the choice is taken.</summary>
        public string pathStringOnChoice => targetPath;

        internal string targetPath;
        internal bool isInvisibleDefault;
        internal Dictionary<string, object> temps;   // temporary variables when the choice was generated
    }
}
