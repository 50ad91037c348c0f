/*
 * Logs each of the low 24 input flags set on a received event.
 */
using UnityEngine;

public class TestInput : InputHandler 
{
	public override void HandleInput (InputEvent inputEvent)
	{
		for (int i = 0; i < 24; i++)
		{
		    if (inputEvent.HasFlag((InputFlag) (1 << i)))
		        Debug.Log("Input Type: " + (InputFlag)(1 << i));
		   
		}
	}

	protected override int InputFlags()
	{
		// Equals 2^24 - 1, setting the low 24 bits, which matches the loop's range.
		return 16777215;
	}

}
