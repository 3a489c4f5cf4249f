namespace ElneRex.UI
{
	// Registered with cUIBackButtonManager; told of the (Android) back button, newest first.
	public interface IUIBackButtonListener
	{
		// Returns true when the press has been dealt with, so older listeners are not told.
		bool BackButtonPressed();
	}
}
