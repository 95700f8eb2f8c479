namespace XNAsteroids
{
	/// <summary>
	/// Signature of the alien events OnFire13 and OnRemove; the alien that raised the event is
	/// passed to the handler.
	/// </summary>
	public delegate void OnAlienEvt(Alien alien);
}
