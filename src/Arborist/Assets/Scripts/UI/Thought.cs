/*
 * Holds one displayable thought: its Ink choice, its text and a default flag.
 */
using Ink.Runtime;

public class Thought
{
    public Choice choice;
    public string text;
    public bool isDefault;
}
