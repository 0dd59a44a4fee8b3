using UnityEngine;

public class MenuManager : SceneSingleton<MenuManager> {
	public delegate void StatusChange(MenuStates s);
	public event StatusChange onChangeStatus;

	public enum MenuStates { NOTHING, INTRO, SHOP }

	/// <summary>
	/// Starts at NOTHING. Only _ChangeState alters it.
	/// </summary>
	private MenuStates  state = MenuStates.NOTHING;
	public MenuStates   State {
		get { return state; }
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

	}

	// --------- PRIVATE METHODS
    void _ChangeState(MenuStates s)
    {
        // Listeners hear only real transitions. Setting the current state again fires nothing.
        if (s != state)
        {
            state = s;
            if (onChangeStatus != null) { onChangeStatus(s); }
        }
	}
}
