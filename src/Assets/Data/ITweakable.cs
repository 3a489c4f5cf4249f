// Implemented by whatever reads values from cTweakablesManager: it registers with
// cTweakablesManager.RegisterForTweakablesUpdate and is told to read them again when the
// remote tweakables have been processed.
public interface ITweakable
{
	void UpdateTweakables();
}
