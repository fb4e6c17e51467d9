namespace AnimationOrTween
{
	/// <summary>
	/// Direction that the tween is currently playing in.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// The signs matter: Reverse and Forward are opposites, and 0 means flip the current
		/// direction.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// When tweening an animation, should it also enable the game object?
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}

	/// <summary>
	/// When tweening an animation, should it also disable the game object?
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Values follow Direction, so a finished tween's direction can be compared against them.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
	
	/// <summary>
	/// Standard UI triggers when using tween collections.
	/// </summary>

	public enum Trigger
	{
		/// <summary>
		/// Explicit values fix each trigger's number, so stored settings keep pointing at the same
		/// trigger if the order changes.
		/// </summary>
		OnClick				= 0,
		OnHover				= 1,
		OnPress				= 2,
		OnHoverTrue			= 3,
		OnHoverFalse		= 4,
		OnPressTrue			= 5,
		OnPressFalse		= 6,
		OnActivate			= 7,
		OnActivateTrue		= 8,
		OnActivateFalse		= 9,
		OnDoubleClick		= 10,
		OnSelect			= 11,
		OnSelectTrue		= 12,
		OnSelectFalse		= 13,
	}
}
