using JALMELIO;
using JALMELIO.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the tray between HIDDEN, VISIBLE and HIGHLIGHT; animations run one at a time and later
/// requests are queued in intendedState.
/// </summary>
public class DialogTrayStateController : MonoBehaviour
{
	#region Types and datasets

	//++ Types and datasets
	public enum State
	{
		HIDDEN = 1,					// Context panel hidden, no highlight
		VISIBLE,					// Context panel visible, no highlight
		HIGHLIGHT					// Context panel visible, darken & highlight
	};

	public delegate void EnterDelegate();
	public delegate void OnStateChangedHandler(State? lastState, State newState);

	#endregion Types and datasets

	public event OnStateChangedHandler OnStateChanged;


	#region Inspector properties and data

	//++ Inspector properties and data
	[HeaderAttribute("Controlled Components")]
	[SerializeField] public Animator contextPanelAnimator;

	[SerializeField] public Animator darkenHighlightAnimator;

	[HeaderAttribute("Panel Components")]
	[SerializeField] public GameObject panelBackground;

	[SerializeField] public GameObject panelForeground;

	[HeaderAttribute("Minimize Button Controls")]
	[SerializeField] public GameObject minimizeButton;

	[Tooltip("Controls the layout of the minimize component. Layout is ignored if null.")]
	[Space]
	[SerializeField] public LayoutElement activeMinimizeLayout;

	[Tooltip("Should be a disabled layout element. Values are copied to activeMinimizeLayout based on state.")]
	[SerializeField] public LayoutElement visibleMinimizeLayout;

	[Tooltip("Should be a disabled layout element. Values are copied to activeMinimizeLayout based on state.")]
	[SerializeField] public LayoutElement highlightMinimizeLayout;

	[HeaderAttribute("Scrolling Content Controls")]
	[SerializeField] public LayoutElement scrollViewLayout;

	[SerializeField] public RectTransform scrollContent;

	[SerializeField] public ExtendedScrollRect scrollRect;

	#endregion Inspector properties and data


	#region Fields and types

	//++ Types
	protected class DialogDetailTrayTransition
	{
		public State state;
		public EnterDelegate enterCallback;

		public DialogDetailTrayTransition(State state, EnterDelegate enterCallback = null)
		{
			this.state = state;
			this.enterCallback = enterCallback;
		}
	}

	//++ Fields
	protected DialogDetailTrayTransition currentState;
	protected DialogDetailTrayTransition targetState;
	protected DialogDetailTrayTransition intendedState;
	protected bool transitionPending;

	private State? lastTargetState;

	#endregion Fields and types

	#region Methods

	void Awake()
	{		
		currentState = new DialogDetailTrayTransition(State.HIDDEN);
		targetState = new DialogDetailTrayTransition(State.HIDDEN);	
		intendedState = new DialogDetailTrayTransition(State.HIDDEN);
	}

	public void BeginTransition(State targetState, EnterDelegate enterCallback = null)
	{
        // Ignores a request for the state already shown when idle, or one already queued during a
        // pending animation.
        if((currentState.state == targetState && !transitionPending) || (intendedState.state == targetState && transitionPending))
		{
			return;
		}

		// Set intended state
		intendedState.state = targetState;
		intendedState.enterCallback = enterCallback;

		// Begin state transition if there's no pending transition, use intended state
		StartTransition();

        if (OnStateChanged != null)
        {
            // Reports the previously requested state, not the shown one; the first report passes
            // null.
            OnStateChanged(lastTargetState, targetState);
        }

        lastTargetState = targetState;
	}

	public void StartTransition()
	{
		if (!transitionPending) 
		{			
			// Set target state
			targetState.state = intendedState.state;
			targetState.enterCallback = intendedState.enterCallback;					

			// Start transition 										
			StartAnimation ();
		}
	}

	public void RevertTransition()
	{
		if (!transitionPending) 
		{
			StartAnimation ();
		} 
		else 
		{
			// Simply replace the intended state with the current state, the next tranisition
			// will check for this discrepancy
			intendedState.state = currentState.state;
			intendedState.enterCallback = currentState.enterCallback;
		}
	}

	public void MinimizeTray()
	{
		if(currentState.state == State.VISIBLE)
		{
			// Minimize the panel
			BeginTransition (State.HIDDEN);
		}
	}

	/// <summary>
	/// Skip jumps animators straight to the stored state, since animations do not progress while
	/// disabled.
	/// </summary>
	void OnEnable()
	{
		if (currentState != null)
		{
			if(currentState.state != State.HIDDEN)
			{
				contextPanelAnimator.SetBool("Visible", true);
				contextPanelAnimator.SetTrigger("Skip");
			}

			if(currentState.state == State.HIGHLIGHT)
			{
				darkenHighlightAnimator.SetBool("Visible", true);
				darkenHighlightAnimator.SetTrigger("Skip");
			}
		}
	}

	void OnDisable()
	{
		// An animation cut off by disabling never calls back, so the pending flag is cleared here.
		transitionPending = false;
	}

	void StartAnimation()
	{
		// While inactive, animators will not call back, so the transition completes immediately.
		if(gameObject.activeInHierarchy)
		{
			// From a visible state the panel redraws or hides, and the darkening is always turned
			// off first.
			if(currentState.state != State.HIDDEN)
			{
				// Main animations
				if (targetState.state != State.HIDDEN)
				{

		    		// Redraw
		    		contextPanelAnimator.SetTrigger("Redraw");
		    		transitionPending = true;
				}
				else
				{
					// Hide
					contextPanelAnimator.SetBool ("Visible", false);
					transitionPending = true;
				}

				// Secondary animations
				darkenHighlightAnimator.SetBool("Visible", false);
			}
			else
			{
				// Reveal
				if (targetState.state != State.HIDDEN) 
				{
					contextPanelAnimator.SetBool("Visible", true);
					darkenHighlightAnimator.SetBool("Visible", targetState.state == State.HIGHLIGHT);
					transitionPending = true;
				} 
			}			
		}
		else 
		{
			ExecuteTransition ();
		}	
	}

    /// <summary>
    /// Expected to be called when the tray animation finishes; also called directly when skipping
    /// animations.
    /// </summary>
    public void ExecuteTransition()
	{
		// Transition completed, simply the states and check for a new state transition start
		transitionPending = false;
		DialogDetailTrayTransition lastState = currentState;
		currentState = targetState;

		// If state matches intended state, no transition is pending, update state
		if (currentState.state == intendedState.state) 
		{
			// Reuse the previous state as the next target state
			targetState = lastState;
			intendedState.state = lastState.state;
			intendedState.enterCallback = lastState.enterCallback;

			// Set active or inactive animations
			darkenHighlightAnimator.SetBool("Visible", currentState.state == State.HIGHLIGHT);

			// Minimize state
			UpdateMinimizeState();

			// Set panel visibility in the foreground and background
			panelBackground.SetActive(currentState.state != State.HIDDEN);
            panelForeground.SetActive(currentState.state != State.HIDDEN);

			// Fire async callback
			if (currentState.enterCallback != null) 
			{
				currentState.enterCallback ();
			}

			// Update layout height.
			UpdateLayoutHeight();

			if(scrollRect != null && scrollRect.gameObject.activeInHierarchy)
			{
				scrollRect.UpdateScrollability();
			}
		}
		else 
		{
			// Swap last state / target state, set intended target state and start transition
			targetState = intendedState;
			intendedState = lastState;
			intendedState.state = targetState.state;
			intendedState.enterCallback = targetState.enterCallback;
			StartTransition ();
		}
	}

	/// <summary>
	/// Updates the height of any layout elements that control the scroll view contents. If
	/// the state transition changes the content height, this method should be called to
	/// update the layout element height when the layout is rebuilt (typically on callback)
	/// </summary>
	public void UpdateLayoutHeight()
	{
		if(scrollViewLayout != null && scrollContent != null && scrollViewLayout.gameObject.activeInHierarchy)
		{
			// Force the contents of the scrollViewLayout to update internal transforms of
			// LayoutGroup
			LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContent);

			// Update the preferred height of the parent layout
			scrollViewLayout.preferredHeight = scrollContent.rect.height;
		}
	}

	void UpdateMinimizeState()
	{
		if(minimizeButton != null)
		{
			// Set active
			minimizeButton.SetActive(currentState.state == State.VISIBLE);

			// Change layout
			if(activeMinimizeLayout != null)
			{
				// Copies values from a template element so one active element serves both layouts.
				var layoutData = currentState.state == State.HIGHLIGHT ? highlightMinimizeLayout : visibleMinimizeLayout;

				activeMinimizeLayout.ignoreLayout = layoutData.ignoreLayout;

				activeMinimizeLayout.minWidth = layoutData.minWidth;
				activeMinimizeLayout.minHeight = layoutData.minHeight;

				activeMinimizeLayout.preferredWidth = layoutData.preferredWidth;
				activeMinimizeLayout.preferredHeight = layoutData.preferredHeight;

				activeMinimizeLayout.flexibleWidth = layoutData.flexibleWidth;
				activeMinimizeLayout.flexibleHeight = layoutData.flexibleHeight;
			}
		}
	}

	/// <summary>
	/// Forces HIDDEN without animation, dropping any queued callback.
	/// </summary>
	public void Clean()
	{
		// Set to initial states
		intendedState.state = targetState.state = State.HIDDEN;
		intendedState.enterCallback = targetState.enterCallback = null;

		// We're skipping animations - trigger state change transitions
		ExecuteTransition();
	}

	#endregion Methods
}
