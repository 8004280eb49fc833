namespace ControllerStartup
{
	/// <summary>
	/// The startup sequence FrmMain walks through. NextStep moves to the next value, so the
	/// declaration order is the order of the sequence.
	/// </summary>
	internal enum ConnectionStep
	{
		Init,
		ConnectingToIPS,
		EvaluatingExState,
		Purging,
		Purged,
		NonEx,
		VerifyConfig,
		WaitingForConfig,
		LoadComplete,
		StartingTPU,
		DisposeObjects,
		CloseForm
	}
}
