/// <summary>
/// A delegate that takes no arguments and returns nothing.
/// </summary>
public delegate void Callback();
