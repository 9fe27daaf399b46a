namespace Galaxy.Viewer.Avatar
{
	/// <summary>
	/// The Delegate to use for bake completion events
	/// </summary>
	/// <param name="baker">the baker that now has a baked object</param>
	internal delegate void Delegate_BakeReady(BakeCollection baker);
}
