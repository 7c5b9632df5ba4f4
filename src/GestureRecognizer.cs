/*
 * Turns raw touch and mouse input into tap, drag, move and zoom callbacks on an IGestureEvent
 * owner. Each Update call reads Unity's Input state for the current frame, updates the stored
 * start and last positions and the gesture state, and reports scaled deltas to the owner. One
 * finger or the left mouse button drags, two fingers or the right button move, pinching or the
 * scroll wheel zooms, and a press released without movement is a tap. Input over any UI element is
 * ignored for that call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Tap marks a press that has not moved yet; only in that state does a release count as a tap.
/// </summary>
public enum GestureState
{
	Idle,
	Tap,
	Drag,
	Move,
	Zoom
}

/// <summary>
/// Receives the gestures that GestureRecognizer finds.
/// </summary>
public interface IGestureEvent
{
	void OnGestureEvent(GestureState state, Vector2 value);
}

// This class handles both touch events on mobile and mouse events on desktop.
// The move gesture control is using two fingers on mobile and the right button of the mouse.
// Zooming can be done by spreading fingers (mobile) or using the scroll wheel (desktop).
public class GestureRecognizer
{
	public GestureRecognizer(IGestureEvent owner)
	{
		_owner = owner;
		_state = GestureState.Idle;
	}

	/// <summary>
	/// Raycasts every EventSystem raycaster at the position and treats any hit as UI; an active
	/// EventSystem is needed, since EventSystem.current is used without a null check.
	/// </summary>
	private bool IsPointerOverUIObject(Vector2 position)
	{
		PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
		eventDataCurrentPosition.position = new Vector2(position.x, position.y);
		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
		return results.Count > 0;
	}

	// Check for input events on mobile and desktop - and notify the parent class for action.
	public void Update()
	{
		if (Input.touchCount == 1)
		{
			Touch touch1 = Input.GetTouch(0);
			Vector2 position1 = new Vector2(touch1.position.x, touch1.position.y);
			// Returning here also leaves _state untouched, so a release over UI reports no tap.
			if (IsPointerOverUIObject(touch1.position))
				return;
			if (touch1.phase == TouchPhase.Began)
			{
				startPosition1 = lastPosition1 = position1;
				_state = GestureState.Tap;
			}
			else if (touch1.phase == TouchPhase.Ended)
			{
				if (_state == GestureState.Tap)
				{
					// Reports the press position, not the release position; a press that moved has
					// switched the state to Drag and produces no tap.
					_owner.OnGestureEvent(GestureState.Tap, startPosition1);
				}
				_state = GestureState.Idle;
			}
			else if (touch1.phase == TouchPhase.Moved)
			{
				// Delta since the previous frame times 0.1, e.g. a move from (100,200) to
				// (110,195) sends (1,-0.5).
				_owner.OnGestureEvent(GestureState.Drag, (position1 - lastPosition1) * _dragSensitivity);
				lastPosition1 = position1;
				_state = GestureState.Drag;
			}
		}
		else if (Input.touchCount == 2)
		{
			Touch touch1 = Input.GetTouch(0);
			Touch touch2 = Input.GetTouch(1);
			Vector2 position1 = new Vector2(touch1.position.x, touch1.position.y);
			Vector2 position2 = new Vector2(touch2.position.x, touch2.position.y);
			if (IsPointerOverUIObject(touch1.position) || IsPointerOverUIObject(touch2.position))
				return;
			if (touch1.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began)
			{
				startPosition1 = lastPosition1 = position1;
				startPosition2 = lastPosition2 = position2;
				_state = GestureState.Tap;
			}
			else if (touch1.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Ended)
			{
				_state = GestureState.Idle;
			}
			else if (touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved)
			{
				// A change in finger distance of more than 4 pixels is a pinch, and anything
				// smaller counts as a two-finger move. Distance 100 shrinking to 90 gives a change
				// of 10 and Zoom (1,1); spreading the fingers gives negative values.
				float lastDistance = Vector2.Distance(lastPosition1, lastPosition2);
				float currentDistance = Vector2.Distance(position1, position2);
				float distanceChange = lastDistance - currentDistance;
				if (System.Math.Abs(distanceChange) > 4.0f)
				{
					_owner.OnGestureEvent(GestureState.Zoom, new Vector2(distanceChange, distanceChange) * _zoomSensitivity);
					lastPosition1 = position1;
					lastPosition2 = position2;
				}
				else
				{
					// Only the first finger's motion is used, equal to (position1 - lastPosition1)
					// * 0.05.
					_owner.OnGestureEvent(GestureState.Move, (lastPosition1 - position1) * -_moveSensitivity);
					lastPosition1 = position1;
					lastPosition2 = position2;
				}
				_state = GestureState.Drag;
			}
		}
		else if (Input.touchCount == 0)
		{
			Vector2 mousePosition = (Vector2)Input.mousePosition;
			if (IsPointerOverUIObject(mousePosition))
				return;
			if (Input.GetMouseButtonDown(0))
			{
				startPosition1 = lastPosition1 = mousePosition;
				_state = GestureState.Tap;
			}
			else if (Input.GetMouseButtonUp(0))
			{
				if (_state == GestureState.Tap)
				{
					_owner.OnGestureEvent(GestureState.Tap, startPosition1);
				}
				_state = GestureState.Idle;
			}
			else if (Input.GetMouseButton(0))
			{
				_owner.OnGestureEvent(GestureState.Drag, (mousePosition - lastPosition1) * _dragSensitivity);
				lastPosition1 = mousePosition;
				_state = GestureState.Drag;
			}
			// The right-button branch runs in the same call as the left-button one, so its state
			// change can override it.
			if (Input.GetMouseButtonDown(1))
			{
				startPosition1 = lastPosition1 = mousePosition;
				_state = GestureState.Tap;
			}
			else if (Input.GetMouseButtonUp(1))
			{
				if (_state == GestureState.Tap)
				{
					_owner.OnGestureEvent(GestureState.Tap, startPosition1);
				}
				_state = GestureState.Idle;
			}
			else if (Input.GetMouseButton(1))
			{
				_owner.OnGestureEvent(GestureState.Move, (mousePosition - lastPosition1) * _dragSensitivity);
				lastPosition1 = mousePosition;
				_state = GestureState.Move;
			}
			else if (Input.mouseScrollDelta.y != 0)
			{
				// Scroll is not scaled by the zoom constant: one notch up gives (-3,-3). It is
				// only checked while the right button is neither pressed, released nor held.
				_owner.OnGestureEvent(GestureState.Zoom, new Vector2(Input.mouseScrollDelta.y * -3, Input.mouseScrollDelta.y * -3));
				_state = GestureState.Idle;
			}
		}
	}

	private IGestureEvent _owner;
	private GestureState _state;
	private Vector2 startPosition1;
	private Vector2 startPosition2;
	private Vector2 lastPosition1;
	private Vector2 lastPosition2;
	private const float _zoomSensitivity = 0.1f;
	private const float _dragSensitivity = 0.1f;
	private const float _moveSensitivity = 0.05f;
}
