/*
 * Shows a camera-facing dialogue bubble that sizes its background to the current line of a
 * Dialogue, and reveals, conceals or dims itself in response to visibility flags, focus events and
 * the blackboard bool named by invisibleKey. A content change runs as a chain. UpdateDisplay locks
 * input and waits a frame, RegenerateShape fades the label out, and WaitAndUpdateShape sets the
 * text and waits a frame for layout. ResizeBackground then tweens the background and icons to the
 * new size, and FadeIn brings the label back. A lock counter, fed by camera start/stop events and
 * by the tweens, decides when the input collider is switched back on or off. While the bubble is
 * off screen, a direction arrow sits on the nearest screen edge, and taps and vertical drags drive
 * the dialogue. Small helper components after it apply scene defaults, write blackboard values and
 * fire UnityEvents on a player-character match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class DialogueDisplay : MonoBehaviour, IPointerTap, IInputReceiver, IDrag{
	/// <summary>
	/// True only when a camera rig exists and its focused display is this instance.
	/// </summary>
	public bool focused => CameraRig.current != null && CameraRig.current.focusedDisplay == this;
	public TMP_Text label;
	public RectTransform labelRect;
	public SpriteRenderer background;
	public BoxCollider inputCollider;
	public Transform appearance;
	public SharedAnimCurve sizeEasing;
	public SharedAnimCurve colorEasing;

	public Event onCameraStartedMoving;
	public Event onCameraStoppedMoving;
	public Event onCameraMoved;
	public DialogueDirectionArrow dirArrow;

	public DialogueDisplayEvent onFocusedDialogueDisplay; 
	public DialogueDisplayEvent onUnfocusedDialogueDisplay; 

	public const float defaultWidth = 2f;
	/// <summary>
	/// Label width in world units before padding; idealBackgroundSize adds paddingX on each side,
	/// so the default 2 gives a background 3 wide.
	/// </summary>
	[NonSerialized]public float curWidth = defaultWidth;
	private const float paddingX = 0.5f;
	private const float paddingY = 0.2f;
	private const float defaultFadeSpeed = 0.5f;
	private const float changeColorSpeed = 0.2f;
	/// <summary>
	/// Multiplier on the label alpha in SetFade, and the direct alpha of the background and icons.
	/// </summary>
	private float fadeOverride;
	/// <summary>
	/// Pixels: if the projected width falls below this, RepositionDisplay scales the appearance up.
	/// </summary>
	private const float minWidthScreenSpace = 250f;
	private const float minArrowScale = 0.2f;
	private bool cameraMoving;
	IEnumerator WaitAndDisplay(){
		// Raised so SetFadeOverride leaves the label alpha to FadeTo while the shape is rebuilt;
		// FadeIn clears it.
		regenerating = true;
		
		yield return null;
		RegenerateShape();
	}

	private void OnEnable(){
		// Pointing away from the camera's forward keeps the bubble's face toward the camera.
		if(MainCamera.current) transform.forward = -MainCamera.current.transform.forward;

		// Locking while the camera moves keeps input off until it stops.
		onCameraStartedMoving.AddPersistentObserver(Lock);
		onCameraStoppedMoving.AddPersistentObserver(Unlock);
		// Displays hidden from the player start with zero override alpha and their visuals
		// switched off.
		if(!visibleToPlayer){
			SetFadeOverride(0);
			appearance.gameObject.SetActive(false);
			dirArrow.gameObject.SetActive(false);

			TryConceal();
		}
		if(debug) Debug.Log("Enabling display on " + dialogue.name);
	}

	private void OnDisable(){
		if(debug) Debug.Log("Disabling display on " + dialogue.name);

		onCameraStartedMoving.RemovePersistentObserver(Lock);
		onCameraStoppedMoving.RemovePersistentObserver(Unlock);
		onCameraMoved.RemovePersistentObserver(RepositionDisplay);
		
		// Ends any in-flight fade, move or resize when the component is disabled.
		fadeTween.Cancel();
		moveTween.Cancel();
		sizeTween.Cancel();
		fadeTweenOverride.Cancel();
		
		if(debug) Debug.Log("Canceling size tween on " + dialogue.name);
		
		onFocusedDialogueDisplay.RemovePersistentObserver(OnDialogueFocused);
		onUnfocusedDialogueDisplay.RemovePersistentObserver(OnDialogueUnfocused);
	}

	private void OnDestroy(){
		dialogue.variables.onBoolChanged -= OnBoolVarChanged;
	}

	Coroutine displayRoutine;
	bool regenerating = false;

	void Awake(){
		// Subscribed in Awake and removed in OnDestroy, so invisibility changes are heard even
		// while the component is disabled.
		dialogue.variables.onBoolChanged += OnBoolVarChanged;
	}
	
	void Start(){
		// initialized marks that Start has run; TryConceal hides instantly before that.
		onCameraRigInit.AddTemporaryObserver(RepositionDisplay);
		initialized = true;
	}
	
	public void TryReveal(){
		if(!visibleToPlayer) return;
		if(visible) return;
		
		// A set invisible flag wins over a reveal request.
		if(dialogue.variables.runtimeInstance.GetBool(invisibleKey)){
			TryConceal();
			return;
		}
		appearance.gameObject.SetActive(true);
		if(debug) Debug.Log($"Revealing display {dialogue.name} that's visible {visible} and visible to player {visibleToPlayer} and engaged? {dialogue.engaged}");
		
		if( ! dialogue.engaged) 
			dialogue.ResetToDescription();
		

		// This subscription is undone in TryConceal's fade-out callback and in OnDisable.
		onCameraMoved.AddPersistentObserver(RepositionDisplay);
		enabled = true;
		concealAfterUnfocused = false;

		
		FadeOverrideTo(1, defaultFadeSpeed);
		// Repositions once the fade-in completes.
		fadeTweenOverride.onFinished += ()=>RepositionDisplay();
		visible = true;
		
		EnableInput();

		onFocusedDialogueDisplay.AddPersistentObserver(OnDialogueFocused);
		onUnfocusedDialogueDisplay.AddPersistentObserver(OnDialogueUnfocused);
	}

	public void TryConceal(bool evenIfEngaged = false){
		
		if(debug) Debug.Log($"Trying to conceal {dialogue.name} with visible {visible} and is current loc {dialogue.isCurrentLocation} and is engaged {dialogue.engaged}");
		// Before Start has run there is no fade; everything is switched off at once, and the
		// checks below still apply.
		if( ! initialized){
			ConcealInstantly();
		}
		if( ! visible) return;

		//Conceals but just so that we can re-focus later.
		if( ! dialogue.isCurrentLocation && dialogue.engaged && !evenIfEngaged){
			// OnUnfocused reads this flag and deactivates the dialogue then.
			concealAfterUnfocused = true;
			return;
		}

		// visible drops at once, but objects and the component switch off only when the fade-out
		// (half the default time, 0.25 s) finishes.
		visible = false;
		FadeOverrideTo(0, defaultFadeSpeed/2);
		fadeTweenOverride.onFinished += ()=> {
			onCameraMoved.RemovePersistentObserver(RepositionDisplay);
			dirArrow.gameObject.SetActive(false);
			appearance.gameObject.SetActive(false);
			enabled = false;
		};

		DisableInput();

		onFocusedDialogueDisplay.RemovePersistentObserver(OnDialogueFocused);
		onUnfocusedDialogueDisplay.RemovePersistentObserver(OnDialogueUnfocused);
	}

	/// <summary>
	/// Leaves visible and the focus/camera observers untouched; only objects, the component and
	/// input are switched off.
	/// </summary>
	private void ConcealInstantly(){ //Less jarring
		dirArrow.gameObject.SetActive(false);
		appearance.gameObject.SetActive(false);
		enabled = false;
		DisableInput();
	}

	/// <summary>
	/// Dims this display when it is in front of the camera and nearer than the newly focused one,
	/// e.g. own local z 3 against target z 5 dims, while z -1 (behind the camera) does not.
	/// </summary>
	private void OnDialogueFocused(DialogueDisplay displayTarget){
		if(displayTarget == this) return;

		Vector3 posLocal = CameraRig.current.mainCam.transform.InverseTransformPoint(displayTarget.transform.position);
		Vector3 meLocal = CameraRig.current.mainCam.transform.InverseTransformPoint(transform.position);

		if(meLocal.z > 0 && meLocal.z < posLocal.z)
			FadeOverrideTo(dragMinYOnScreen, defaultFadeSpeed);
	}

	private void OnDialogueUnfocused(DialogueDisplay displayTarget){
		if(displayTarget == this) return;

		// Restores full override alpha only if the label is partly transparent.
		if(label.color.a < 1){
			FadeOverrideTo(1, defaultFadeSpeed);
		}
	}

	/// <summary>
	/// The current location is deactivated without concealing, a deferred conceal deactivates with
	/// concealing, and otherwise only the drag offset and tweens are reset.
	/// </summary>
	public void OnUnfocused(){
		dialogue.OnUnfocused();
		if(dialogue.isCurrentLocation) dialogue.Deactivate(false);
		else if(concealAfterUnfocused){
			concealAfterUnfocused = false;
			dialogue.Deactivate(true);
		}
		
		else ResetAppearance();
	}

	private void ResetAppearance(){
		if(appearance.localPosition != Vector3.zero){
			var curPos = appearance.localPosition;
			// curPos is captured so the lerp runs from the offset at the moment of the reset back
			// to zero over 0.5 s.
			moveTween.Set(
				(value)=> appearance.localPosition = Vector3.LerpUnclamped(curPos, Vector3.zero, value),
				resetPosDuration, resetMovement.curve, 0, 1
			);
			moveTween.Start();
		}
		fadeTween.Cancel();
		sizeTween.Cancel();
	}

	/// <summary>
	/// UL.x is the left edge and DR.x the right edge in pixels, so the bubble counts as on screen
	/// horizontally when any part overlaps 0 to Screen.width.
	/// </summary>
	private bool onScreenX => screenSpaceDR.x >= 0 && screenSpaceUL.x <= Screen.width; 
	/// <summary>
	/// UL.y is the top edge and DR.y the bottom edge, so this tests vertical overlap with the
	/// screen.
	/// </summary>
	private bool onScreenY => screenSpaceUL.y >= 0 && screenSpaceDR.y <= Screen.height; 

	private bool onScreen => onScreenX && onScreenY;

	[System.NonSerialized]public Vector2 targetSize;
	public void RepositionDisplay(){
		if(MainCamera.current == null) return;
		// Runs at most once per frame; LateUpdate clears the flag.
		if(repositionedThisFrame) return;
		// Unity's null check is true for destroyed objects, so a callback that arrives late
		// removes itself.
		if(this == null) {
			onCameraMoved.RemovePersistentObserver(RepositionDisplay);
			return;
		}
			
		if( ! enabled) return;

		transform.forward = -MainCamera.current.transform.forward;
		UpdateExtents();
		RepositionDirectionArrow();

		if(debug)Debug.Log($"Screen space extents on {dialogue.name} are {screenSpaceExtents.x} vs min width {minWidthScreenSpace}");
		// Extents are measured from transform, not appearance, so the scale set here does not feed
		// back; e.g. a width of 125 px gives scale 2, and a width of 0 gives infinity, which is
		// skipped.
		if(screenSpaceExtents.x < minWidthScreenSpace){
			float scaleNeeded = Mathf.Abs(minWidthScreenSpace/screenSpaceExtents.x);
			if( ! float.IsPositiveInfinity(scaleNeeded))
				appearance.localScale = Vector3.one * scaleNeeded;
			
		}else{
			appearance.localScale = Vector3.one;
		}
		
		repositionedThisFrame = true;
	}

	bool repositionedThisFrame = false;
	float deltaYBot, deltaYTop, deltaXLeft, deltaXRight;
	float dot;

	private void LateUpdate(){
		repositionedThisFrame = false;
	}

	private void RepositionDirectionArrow(){
		// The arrow lines up with the bubble's centre along the chosen edge.
		var screenSpaceCenter = (screenSpaceDR + screenSpaceUL)/2;

		void DisableArrow(){
			dirArrow.gameObject.SetActive(false);
		}

		void EnableArrow(){
			dirArrow.gameObject.SetActive(true);
		}

		void PlaceLeftSide(){
			PlaceAtPosSS(new Vector2(0, screenSpaceCenter.y));
			RotRelativeToCamera(180);
			ScaleByDelta(deltaXLeft, Screen.width);
		} 

		void PlaceRightSide(){
			PlaceAtPosSS(new Vector2(Screen.width, screenSpaceCenter.y));
			RotRelativeToCamera(0);
			ScaleByDelta(deltaXRight, Screen.width);

		}

		void PlaceBotSide(){
			PlaceAtPosSS(new Vector2(screenSpaceCenter.x, 0));
			RotRelativeToCamera(270);
			ScaleByDelta(deltaYBot, Screen.height);
		}

		void PlaceTopSide(){
			PlaceAtPosSS(new Vector2(screenSpaceCenter.x, Screen.height));
			RotRelativeToCamera(90);
			ScaleByDelta(deltaYTop, Screen.height);
		}

		void PlaceAtPosSS(Vector2 posSS){			
			// Clamped to the screen and set just past the near clip plane so the arrow sits in
			// front of the scene.
			var clampedPos = new Vector3(Mathf.Clamp(posSS.x, 0, Screen.width), Mathf.Clamp(posSS.y, 0, Screen.height), MainCamera.current.nearClipPlane + 0.01f);
			var worldPos = MainCamera.current.ScreenToWorldPoint(clampedPos);
			dirArrow.transform.position = worldPos; 
			dirArrow.transform.rotation = Quaternion.identity;
			EnableArrow();
		}

		void RotRelativeToCamera(float z){
			// Callers use 0 for right, 90 for top, 180 for left and 270 for bottom.
			dirArrow.transform.rotation = MainCamera.current.transform.rotation*Quaternion.Euler(0,0,z);
		}

		void ScaleByDelta(float delta, float max){
			if(dot < 0) {
				dirArrow.transform.localScale = new Vector3(minArrowScale,minArrowScale,minArrowScale);
				return;
			}
			// Delta 0 gives 1.2, half of max gives 0.7, and max or beyond gives 0.2, the same size
			// used when the bubble is behind the camera.
			dirArrow.transform.localScale = Vector3.one*(1.2f - Mathf.Min(delta, max)/max);
		}

		if(onScreen){
			DisableArrow();
			return;
		} 
		
		// Each delta is how far, in pixels, the bubble lies past that screen edge; a positive
		// value means it is fully beyond it.
		deltaYBot = -screenSpaceUL.y;
		deltaYTop = screenSpaceDR.y - Screen.height;
		deltaXLeft = -screenSpaceDR.x;
		deltaXRight = screenSpaceUL.x - Screen.width;

		Vector3 dirToObject = Vector3.Normalize(transform.position - MainCamera.current.transform.position);
		// Positive when the bubble is in front of the camera, negative when behind.
		dot = Vector3.Dot(MainCamera.current.transform.forward, dirToObject);
		float yDelta = Mathf.Max(deltaYBot, deltaYTop);
		
		// When dot <= 0 the test uses the opposite side's delta, so the left arrow is picked from
		// deltaXRight.
		if(deltaXLeft > 0 && dot > 0 || deltaXRight > 0 && dot <= 0){
			if(onScreenY || dot < 0){ //It's behind, but still show on the side of the screen.
				PlaceLeftSide();
				
			}else if(Mathf.Abs(screenSpaceDR.x) > yDelta){
				PlaceLeftSide();
			}else if(deltaYBot > deltaYTop){
				PlaceBotSide();
			}else{
				PlaceTopSide();
			}

		}else if(deltaXRight > 0 && dot > 0 || deltaXLeft > 0 && dot <=0){
			if(onScreenY || dot < 0){ //It's behind, but still show on the side of the screen.
				PlaceRightSide();
				
			}else if(screenSpaceUL.x - Screen.width > yDelta){
				PlaceRightSide();
			}else if(deltaYBot > deltaYTop){
				PlaceBotSide();
			}else{
				PlaceTopSide();
			}
		
		}else if(deltaYBot > deltaYTop){
			PlaceBotSide();
		}else{
			PlaceTopSide();
		}
		dirArrow.gameObject.SetActive(true);
		
	}

	/// <summary>
	/// fadeTween drives label alpha, fadeTweenOverride the override alpha, sizeTween the background
	/// resize, and moveTween the drag reset.
	/// </summary>
	public Tween fadeTween = new Tween();
	private Tween fadeTweenOverride = new Tween();

	public Tween sizeTween = new Tween();
	private Tween moveTween = new Tween();
	
	public Event onCameraRigInit;

	private Vector2 screenSpaceDR;
	private Vector2 screenSpaceUL;
	private Vector2 screenSpaceExtents;
	private Vector3 extentsWSR;
	private Vector3 extentsWSL;

	public SharedAnimCurve resetMovement;
	private const float resetPosDuration = 0.5f;

	private void FadeTo(float alpha, float time = defaultFadeSpeed){
		// Starting from the label's current alpha avoids a jump when a fade interrupts another.
		var labelAlphaStart = label.color.a;
		fadeTween.Set(
			(value)=>{
				var colorAlpha = Mathf.Lerp(labelAlphaStart, alpha, value);
				SetFade(colorAlpha);
			},
			time, colorEasing.curve, 0, 1
		);
		// Each FadeTo releases one lock when it finishes or is canceled.
		fadeTween.onFinished += Unlock;
		fadeTween.onCanceled += Unlock;
		fadeTween.Start();
	}

	private void SetFade(float alpha){
		var color = label.color;
		// Label alpha is the product, e.g. a fade value of 1 with an override of 0.5 yields 0.5.
		color.a = alpha*fadeOverride;
		label.color = color;
	}

	private void SetFadeOverride(float alpha){ //For elements that are NOT the label
		fadeOverride = alpha;
		if(!regenerating) SetFade(alpha);
		
		
		var spriteRendererColor = background.color;
		spriteRendererColor.a = alpha;

		background.color = spriteRendererColor;

		foreach(var elem in iconElements){
			var col = elem.color;
			col.a = alpha;
			elem.color = col;
		}
	}

	/// <summary>
	/// Renderers are enabled right away when fading in, but disabled only after a fade to zero
	/// finishes.
	/// </summary>
	private void FadeOverrideTo(float alpha, float time = defaultFadeSpeed){
		
		float startOverride = fadeOverride;
		fadeTweenOverride.Set(
				(value)=>{
					SetFadeOverride(Mathf.Lerp(startOverride, alpha, value));
				},
				time, colorEasing.curve, 0, 1
			);
		
			if(alpha > 0) EnableElements(true);
			else fadeTweenOverride.onFinished += ()=>EnableElements(false);
		
		fadeTweenOverride.Start();
	}

	private void EnableElements(bool state){
		foreach(var elem in iconElements) elem.enabled = state;
		background.enabled = state;
		label.enabled = state;
	}

	//On Dialogue events
	private void OnBoolVarChanged(string key, bool value){
		// Only the invisible key matters; true conceals, and false reactivates the dialogue only
		// for displays visible to the player.
		if (key != invisibleKey) return;
		Debug.Log($"Logging invisibility change on {dialogue.name} with value {value}");
		if(value) TryConceal();
		else if(visibleToPlayer)
			dialogue.Activate();
	}

	public void UpdateDisplay(){
		// Restarting stops the pending coroutine and releases its lock before taking a new one, so
		// repeated calls hold a single lock.
		if(displayRoutine != null){
			StopCoroutine(displayRoutine);
			Unlock();
		}
		Lock();
		displayRoutine = StartCoroutine(WaitAndDisplay());
	}

	public const string invisibleKey = "invisible";
	public Dialogue dialogue;
	public bool visibleToPlayer;
	private bool visible;
	private bool initialized;
	private bool concealAfterUnfocused;
	public bool debug;

	void RegenerateShape(){
		
		void FadeColorOut(){
			// Fades out first only when no label fade is running; otherwise it goes straight to
			// the shape update.
			if(fadeTween.isFinished){
				FadeTo(0, defaultFadeSpeed);
				fadeTween.onFinished += ()=>{
					// Guards against the callback arriving after the object was destroyed.
					if(this != null)
					StartCoroutine(WaitAndUpdateShape());
				};
				return;
			}
			StartCoroutine(WaitAndUpdateShape());
		}
		
		FadeColorOut();
	}

	IEnumerator WaitAndUpdateShape(){
		label.text = dialogue.currentLine;
		labelRect.sizeDelta = new Vector2(curWidth + paddingX*2, 1);
		// Waiting a frame lets TextMeshPro update renderedHeight for the new text before it is
		// measured.
		yield return null;
		
		ResizeBackground();
	}

	void ResizeBackground(){
		if(!enabled) return;
		ResetAppearance();
		Lock();
		sizeTween.Cancel();
		var initSize = background.size;
		targetSize = idealBackgroundSize;
		// Duration scales with the size change, e.g. (3,1) to (3,2) is distance 1, so 0.5 s; an
		// unchanged size gives zero.
		var dist = Vector2.Distance(initSize, targetSize);
		var initIconPos = iconContainer.transform.localPosition.y;
		sizeTween.Set(
			(value)=>{
				background.size = Vector2.Lerp(initSize, targetSize, value);
				// The icon container rises by half of any height above 1, plus
				// iconContainerOffset.
				iconContainer.transform.localPosition = new Vector3(0, Mathf.Lerp(initIconPos, iconContainerOffset + (targetSize.y - 1)*0.5f, value));
			},
			defaultFadeSpeed * dist, sizeEasing.curve, 0, 1
		); 
		// The resize lock is released by FadeIn's FadeTo, or here on cancel.
		sizeTween.onFinished += ()=>FadeIn();
		sizeTween.onCanceled += Unlock;		
		sizeTween.Start();

		labelRect.sizeDelta = new Vector2(labelRect.sizeDelta.x, targetSize.y);
		inputCollider.size = new Vector3(targetSize.x, targetSize.y, dragMinYOnScreen);
		// Refocusing lets the camera frame the new size.
		if(focused)
			CameraRig.current.FocusOnDialogue(this);
	}
	
	void FadeIn(){
		FadeTo(1, defaultFadeSpeed);
		fadeTween.onFinished += ()=>regenerating = false;
	}

	public Transform iconContainer;
	

	public List<SpriteRenderer> iconElements;
	float iconContainerOffset;

	[FormerlySerializedAs("disabledBorder")]
	public Sprite disabledBackground;
	[FormerlySerializedAs("enabledBorder")]
	public Sprite enabledBackground;
	/// <summary>
	/// Used as the drag top margin, the collider depth and the dim alpha for displays in front of a
	/// focused one.
	/// </summary>
	private const float dragMinYOnScreen = 0.1f;

	//INPUT
	bool IInputReceiver.enabled{ get => enabled; set => enabled = value;}

	public void DisableInput(){
        inputCollider.enabled = false;
		background.sprite = disabledBackground;
    }
    public void EnableInput(){
		// Input turns on only while the story can continue or offers choices; otherwise nothing
		// changes.
		if(dialogue.story.canContinue || dialogue.story.currentChoices.Count > 0){
			inputCollider.enabled = true;
			background.sprite = enabledBackground;
		}
    }

    public void OnPointerTap(PointerData data){
		// Taps are ignored while any fade, resize or camera move is running, or while another
		// display holds focus.
		if( ! fadeTween.isFinished) return; //Avoids tapping when it's regenerating
		if( ! sizeTween.isFinished) return;
		if(CameraRig.current.focusedDisplay && CameraRig.current.focusedDisplay != this) return; //Avoids double hits
		if( ! CameraRig.current.moveTween.isFinished) return;   //Avoids bugs when things are still animating

		// The first tap focuses; it then picks a thought right away or continues the story once
		// the camera move ends.
		if(!focused) {
			dialogue.Focus();
			if(dialogue.thoughtCandidates.Count > 0)
				dialogue.PickRandomChoice();
			else
				CameraRig.current.moveTween.onFinished += ()=> dialogue.ContinueStory(true);
			
			return;
		}

		if(dialogue.thoughtCandidates.Count == 0){
			dialogue.ContinueStory(true);
		}else if(dialogue.curThought == null){
			dialogue.PickRandomChoice();
		}
		
    }

	Vector3 lastIntersectionPt;
	Vector3 intersectionPt;

    public void OnDragStart(DragData evt){
        if(!focused) return;
		CalculateInputIntersection(evt.pointerData);
		lastIntersectionPt = intersectionPt;
    }

	void CalculateInputIntersection(PointerData evt){
		var tr = transform;
		// If the ray misses the plane, intersectionPt keeps its previous value.
		var plane = new Plane(tr.forward, tr.position);
		if(plane.Raycast(evt.ray, out var enter)){
			intersectionPt = evt.ray.GetPoint(enter);
		}
	}

	public void OnDrag(DragData evt){
		if(!focused) return;

        CalculateInputIntersection(evt.pointerData);
		var dragAmnt = transform.InverseTransformVector(intersectionPt - lastIntersectionPt);
		// Only vertical movement in the display's own space is kept.
		dragAmnt.x = 0;

		var newLocalPos = appearance.localPosition;
		newLocalPos += dragAmnt;

		var mag = newLocalPos.magnitude;
		// Rejects moves below zero or past the height less 0.1, e.g. a height of 1.4 allows
		// offsets up to 1.3.
		if(newLocalPos.y > 0 && mag > idealBackgroundSize.y - dragMinYOnScreen) return;
		if(newLocalPos.y < 0) return;

		appearance.localPosition = newLocalPos;
		lastIntersectionPt = intersectionPt;
	}

	public void OnDragEnd(PointerData evt){
    }

	public void UpdateExtents(){
		var size = idealBackgroundSize/2;
		
		extentsWSR = transform.TransformPoint(size);
		// The opposite corner is mirrored through the centre.
		extentsWSL = transform.position - (extentsWSR - transform.position);
		screenSpaceUL = MainCamera.current.WorldToScreenPoint(extentsWSR);
		screenSpaceDR = MainCamera.current.WorldToScreenPoint(extentsWSL);
		screenSpaceExtents = (screenSpaceDR-screenSpaceUL)/transform.localScale.x;
	}

	/// <summary>
	/// Width 2 and a rendered height of 1 give a 3 by 1.4 background.
	/// </summary>
	Vector2 idealBackgroundSize => new Vector2(curWidth + paddingX*2, label.renderedHeight + paddingY*2);
	int _locks;
	int locks{
		get => _locks;
		set{
			// Clamped at zero, so extra Unlock calls cannot go negative; input goes off only when
			// the component is disabled with locks held, and back on only when it is enabled with
			// none.
			_locks = Mathf.Max(0,value);
			if( ! enabled && locks > 0) DisableInput();
			else if(enabled && locks == 0){
				 EnableInput();
			}
		}
	}

	void Lock(){
		locks++;
	}

	void Unlock(){
		if(this == null) {
			onCameraStoppedMoving.RemovePersistentObserver(Unlock);
			return; //IDK how this can get called but i saw it once in the logs
		}
		locks--;
	}
}

public class SceneDefaults : MonoBehaviour{
	public string defaultBackground;
	public AudioParamDefault[] audioParamDefaults;
	/// <summary>
	/// Applies the background and each audio parameter with a time of 0.
	/// </summary>
	private void Start(){
		CameraRig.current.SetBackgroundColor(defaultBackground, 0);
		foreach(var param in audioParamDefaults){
			Environment.current.SetParameter(param.paramName, param.defaultValue, 0);
		}
	}
}
[Serializable]
public class AudioParamDefault{
	public string paramName;
	public float defaultValue;
}

/// <summary>
/// Writes the configured bool key on the blackboard's runtime instance.
/// </summary>
public class SetBBVarBool : MonoBehaviour{
    public Blackboard bb;
    public string key;

    public void Set(bool state){
        bb.runtimeInstance.SetBool(key, state, true);
    }


}

/// <summary>
/// Writes the configured string key on the blackboard's runtime instance.
/// </summary>
public class SetBBVarString : MonoBehaviour{
	public Blackboard bb;
    public string key;

    public void Set(string val){
        bb.runtimeInstance.SetString(key, val, true);
    }
}


public class UEventOnPlayerCharSwitched : MonoBehaviour{
	
	public Event onPlayerCharSwitched;
	public List<string> matches;
	public UnityEvent onValueMatched;
	public UnityEvent onValueNotMatched;

	private void OnEnable(){
		onPlayerCharSwitched.AddPersistentObserver(OnPlayerCharChanged);
	}

	private void OnDisable(){
		onPlayerCharSwitched.RemovePersistentObserver(OnPlayerCharChanged);
	}

	/// <summary>
	/// Fires onValueMatched when the current character's identifier is in matches, otherwise
	/// onValueNotMatched.
	/// </summary>
	void OnPlayerCharChanged(){
		if(matches.Contains(Player.current.character.identifier)){
			onValueMatched.Invoke();
			return;
		}
		onValueNotMatched.Invoke();
	}

}

public class LinkedDialogues : MonoBehaviour{
}
