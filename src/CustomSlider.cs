/*
 * Drives a horizontal paged view. Each frame Update reads mouse input (in the editor) or
 * single-touch input into a fractional pageIndex. When no drag is active it eases pageIndex toward
 * either a page requested through gotoPage (the magnet) or a whole page chosen from the last swipe
 * direction (the springs). Whenever pageIndex changes, updateLayout places the pages side by side,
 * offset by pageIndex times the canvas width, keeps only the one or two pages in view active and
 * ticks the matching dot. A separate show value from 0 to 1 fades and scales the slider against
 * otherGroups: show and hide set its target, and dragging past either end writes it directly so
 * the slider fades out. inputWasDetected blocks easing during a drag, and useMagnit stays set from
 * gotoPage until the magnet arrives or a drag starts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CustomSlider : MonoBehaviour
{
	/// <summary>
	/// Swipe intent taken from the last frame of a drag. applySprings uses it to round the release
	/// point toward a neighbouring page; HOLD and UNDEFINED round to the nearest page.
	/// </summary>
	public enum OVERSWIPE_DIRECTION
	{
		WANTS_UNDEFINED,
		WANTS_HOLD,
		WANTS_RIGHT,
		WANTS_LEFT
	}



	/// <summary>
	/// Fetched in Start and show, and added by applyShowEffect if still missing. Its alpha is the
	/// fade of the whole slider.
	/// </summary>
	private CanvasGroup canvasGroup;



	//--------------------------------------------------------------------------

	float iosSpeedAmplifier = 2.00f;
	//--------------------------------------------------------------------------

	[Tooltip("Объект, с которого берется ширина страниц. RectTransform")]    public RectTransform canvas;
	/// <summary>
	/// Page i sits i canvas widths to the right of page 0 when pageIndex is 0.
	/// </summary>
	[Tooltip("Список страниц. RectTransform[]")]    					  	public RectTransform[] pages;
	/// <summary>
	/// updateLayout only switches the dot for the current page on; it never switches any dot off
	/// itself.
	/// </summary>
	[Tooltip("Список точек индикаторов. Toggle[]")]     					  	public Toggle[] dots;



	/// <summary>
	/// Horizontal pointer change since the previous frame, divided by the screen width and
	/// multiplied by 60. It is positive when the pointer moves right.
	/// </summary>
	[Tooltip("Это свойство отбражается здесь для отладки. Вообще оно должно быть private. Оно отображает текущую скорость перемешения пальца по экрану. Измеряется в страниц в секунду. float")]
	public float currentRightSpeed;
	/// <summary>
	/// Above this magnitude the sign of the last frame's movement alone picks the direction, so a
	/// quick flick outweighs the total drag distance.
	/// </summary>
	[Tooltip("Максимальная скорость перемещения пальца (по модулю). Измеряется в страниц в секунду. Необходима для расчета помощи при перелистывании страниц. float")]
	public float rightMaxSpeed = 1.00f;
	/// <summary>
	/// Between this and rightMaxSpeed the direction follows the whole drag since touch-down. At or
	/// below it the release counts as a hold.
	/// </summary>
	[Tooltip("Миниимальная скорость перемещения пальца (по модулю). Измеряется в страниц в секунду. Необходима для расчета помощи при перелистывании страниц. float")]
	public float rightMinSpeed = 0.01f;
	[Tooltip("Это свойство отбражается здесь для отладки. Вообще оно должно быть private. Оно отображает текущее направление куда хочет перелистнуть пользователь. OVERSWIPE_DIRECTION")]
	public OVERSWIPE_DIRECTION direction = OVERSWIPE_DIRECTION.WANTS_UNDEFINED;

	public Text debugDirection;
	public Text debugSpeed;

	#region slider params



	/// <summary>
	/// A value of 1.5 sits halfway between pages 1 and 2. While dragging it can go below 0 or past
	/// the last index, and applySprings may settle it on -1 or pages.Length when the start or exit
	/// pages are enabled.
	/// </summary>
	[Tooltip("Основное свойство слайдера. Отображает текущую страницу. Обратите внимание, что это значение может принимать промежуточные значения. float")]
	public float pageIndex = 0;
	/// <summary>
	/// Value of pageIndex at the last layout. Update compares the two, so layout only runs when
	/// pageIndex has moved.
	/// </summary>
	private float _pageIndex;
	public float 	indexSpeed;
	[Tooltip("Флаг. Может ли последняя страница закрыть плавно слайдер. bool")]
	public bool useExitPage = true;
	[Tooltip("Скорость перелистывания. Используется в Math.Lerp и лежит в пределах от 0(никогда) до 1(моментально)). float")]
	public float springForce = .1f;
	[Tooltip("Значение, которое прибавляется, чтобы перелистнуть. Измеряется в страницах и должно лежать в пределах от 0(много двигать) до 0.5(чуть-чуть двигать). float")]
	public float overSwipeValue = .2f;



	[Tooltip("Скорость перелистывания на определенную страницу. Используется в gotoPage(), а там в Math.Lerp и лежит в пределах от 0(никогда) до 1(моментально)). float")]
	public float magnitForce = .1f;



	/// <summary>
	/// True while a drag that began inside canvas is held. It becomes false on the first frame with
	/// no mouse button, or with other than one touch, which lets Update resume easing.
	/// </summary>
	[HideInInspector]
	public bool inputWasDetected = false;
	public Rect hitArea;
	/// <summary>
	/// Drag position is recomputed from these start values every frame rather than accumulated, so
	/// rounding does not drift.
	/// </summary>
	float inputWasDetectedPage;
	Vector2 inputWasDetectedPosition;
	/// <summary>
	/// Pointer position on the previous frame, used only for currentRightSpeed.
	/// </summary>
	Vector2 previewPosition;



	[Tooltip("Флаг. Может ли перетягивание влево первой чтраницы закрыть плавно слайдер. bool")]
	public bool useStartExitPage = false;
	/// <summary>
	/// Set by gotoPage. While it is set and no drag is active, applyMagnit runs instead of
	/// applySprings. It is cleared on arrival or when a drag starts.
	/// </summary>
	bool useMagnit = false;
	float magnitPage;



	[Tooltip("Скорость появления(исчезновения) слайдера. Используется в Math.Lerp и лежит в пределах от 0(никогда) до 1(моментально)). float")]
	public float showSpeed = .1f;
	/// <summary>
	/// Visibility from 0 (hidden) to 1 (shown). applyShowEffect eases it toward
	/// showEffectValueTarget and turns it into alpha and scale.
	/// </summary>
	public float 	showEffectValue = 0;
	float 	showEffectValueTarget = 0;
	public bool 	useShowScaling = true;
	[Tooltip("Если нужно отображать слайдер как бы полупрозрачно. float")]
	public float 	alphaAmplifier = 1.0f;
	/// <summary>
	/// Last applied alphaAmplifier, so a change in the inspector reapplies the effect even after
	/// the show value has settled.
	/// </summary>
	float			_alphaAmplifier = 1.0f;

	[Tooltip("Группа объектов, которых надо плавно скрыть при появлении слайдера или, соответственно, отобразить при исчезновении слайдера. CanvasGroup[]")]
	public CanvasGroup[] otherGroups;
	#endregion

	#region ивенты слайдера
	public UnityEvent OnStartShow;
	public UnityEvent OnStartHide;
	public UnityEvent OnEndShow;
	public UnityEvent OnEndHide;
	#endregion
	/// <summary>
	/// When true, show records the not_first_launch flag in PlayerPrefs.
	/// </summary>
	public bool mainSlider = true;
	void Start ()
	{
		// The amplifier doubles springForce, magnitForce and showSpeed on iPhone before they are
		// clamped to 1.
		if(Application.platform == RuntimePlatform.IPhonePlayer)
			iosSpeedAmplifier = 2.00f;
		else
			iosSpeedAmplifier = 1.00f;

		canvasGroup = GetComponent<CanvasGroup>();
		show();
	}

	/// <summary>
	/// Input is read before easing, so a frame with a finger down never also springs. Layout runs
	/// last, so it sees the pageIndex that both steps produced.
	/// </summary>
	void Update ()
	{
		// applyShowEffect runs only while the show value is still moving or alphaAmplifier has
		// changed. The block below runs every frame regardless.
		if(showEffectValue != showEffectValueTarget || _alphaAmplifier != alphaAmplifier)applyShowEffect();
		{
			updateInput();		




			// когда вводов нет
			if(!inputWasDetected)
			{
				if(useMagnit)
				{
					applyMagnit();
				}
				else
				{
					applySprings();
				}
			}
		}




		if(_pageIndex != pageIndex)updateLayout();
	}	// Update

#region WRAPPER IN OUT
	/// <summary>
	/// Re-enabling shows the slider again from page 0; OnDisable zeroed the value, so it fades in
	/// from hidden.
	/// </summary>
	void OnEnable()
	{
		show();
	}

	void OnDisable()
	{
		showEffectValue = 0;
	}
#endregion
#region установка позиций страниц, точек и поддержка лэйаута



	public void updateLayout()
	{
		indexSpeed = ((pageIndex - _pageIndex) * Time.deltaTime / Time.fixedTime);
		_pageIndex = pageIndex;




		if(dots != null)
		if(dots.Length > 0)
		{
			// Rounded and clamped into the dot range, so the exit positions -1 and pages.Length
			// still light the first or last dot.
			int toggleIndex = Mathf.Clamp(Mathf.RoundToInt(pageIndex), 0, dots.Length - 1);
			dots[toggleIndex].isOn = true;
		}





		float w = canvas.rect.width;
		// inPages and outPages bracket a fractional index. At 1.3 they are RoundToInt(0.81) = 1
		// and RoundToInt(1.79) = 2. At exactly 2.0 they are RoundToInt(1.51) = 2 and
		// RoundToInt(2.49) = 2, so a settled slider keeps a single page active.
		int inPages = Mathf.RoundToInt(pageIndex - .49f);
		int outPages = Mathf.RoundToInt(pageIndex + .49f);
		for(int i = 0; i < pages.Length; i++)
		{
			// The x offset is (i - pageIndex) canvas widths. At pageIndex 1.3, page 2 sits 0.7
			// widths to the right.
			pages[ i].anchoredPosition3D = new Vector3(-pageIndex * w + i * w, 0, 0);


			// Every other page is deactivated. The activeSelf checks skip SetActive when nothing
			// would change.
			if(i == inPages || i == outPages)
			{
				if(!pages[i].gameObject.activeSelf)pages[i].gameObject.SetActive(true);
			}
			else
			{
				if(pages[i].gameObject.activeSelf)pages[i].gameObject.SetActive(false);
			}
		}





	}	// updateLayout
	#endregion
	#region ввод
	public void updateInput()
	{
		// The editor treats the left mouse button as the finger; other platforms use touches. Both
		// branches apply the same rules.
		if(Application.isEditor)
		{
			if(Input.GetMouseButton(0))
			{
				if(!inputWasDetected)
				{
					Vector2 mousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
					// A drag only starts on a press inside canvas. Returning here also skips the
					// exit-page and debug updates for that frame.
					if(!RectTransformUtility.RectangleContainsScreenPoint(canvas, mousePosition)) return;




					inputWasDetectedPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
					previewPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
					// Recorded on the first held frame only; later frames with the button still
					// down skip this block.
					inputWasDetectedPage = pageIndex;
				}




				inputWasDetected = true;
				useMagnit = false;





				float delta = inputWasDetectedPosition.x - Input.mousePosition.x;
				// Moving the pointer left by one full screen width advances exactly one page.
				// Starting at page 2, a 270 px move left on a 1080 px screen gives 2.25.
				pageIndex = inputWasDetectedPage + delta / Screen.width;




				// The sign is opposite to delta: moving left gives a negative speed, which the
				// fast branch maps to WANTS_RIGHT, matching delta > 0 in the slower branch.
				currentRightSpeed = (Input.mousePosition.x - previewPosition.x) * 60 / Screen.width;
				if(Mathf.Abs(currentRightSpeed) > rightMaxSpeed)
				{
					if(currentRightSpeed < 0) direction = OVERSWIPE_DIRECTION.WANTS_RIGHT;
					else direction = OVERSWIPE_DIRECTION.WANTS_LEFT;
				}
				else if(Mathf.Abs(currentRightSpeed) > rightMinSpeed)
				{
					if(delta > 0) direction = OVERSWIPE_DIRECTION.WANTS_RIGHT;
					else direction = OVERSWIPE_DIRECTION.WANTS_LEFT;
				}
				else
				{
					direction = OVERSWIPE_DIRECTION.WANTS_HOLD;
				}




				previewPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			}
			else
			{
				// Releasing ends the drag. direction keeps its last value for applySprings.
				if(inputWasDetected)inputWasDetected = false;
			}




			// Dragging past the last page fades the slider straight from the drag. With 3 pages,
			// pageIndex 2.4 gives Clamp01(3 - 2.4) = 0.6, and 3.0 or more gives 0.
			if(useExitPage)
			{
				if (pageIndex > Mathf.Max(0, pages.Length - 1))
				{
					showEffectValue = Mathf.Clamp01((pages.Length) - pageIndex);
				}
			}	// useExitPage




			// Dragging before the first page fades in the same way. pageIndex -0.3 gives 1 - 0.3 =
			// 0.7, and -1 or less gives 0.
			if (useStartExitPage)
			{
				if (pageIndex < 0)
				{
					showEffectValue = 1-Mathf.Clamp01(Mathf.Abs(pageIndex));
				}
			}	// useStartExitPage





			if(debugDirection != null)
			{
				debugDirection.text = direction.ToString ();
			}
			if(debugSpeed != null)
			{
				debugSpeed.text = currentRightSpeed.ToString("F3");
			}
		}	// editor
		else
		{
			// Any touch count other than one, including a second finger, ends the drag just like
			// lifting the finger.
			if(Input.touchCount == 1)
			{
				Touch touch = Input.GetTouch(0);




				if(!inputWasDetected)
				{
					if(!RectTransformUtility.RectangleContainsScreenPoint(canvas, touch.position)) return;




					inputWasDetectedPosition = touch.position;
					previewPosition = touch.position;
					inputWasDetectedPage = pageIndex;
				}




				inputWasDetected = true;
				useMagnit = false;





				Vector2 delta = inputWasDetectedPosition - touch.position;
				pageIndex = inputWasDetectedPage + delta.x / Screen.width;




				currentRightSpeed = (touch.position.x - previewPosition.x) * 60 / Screen.width;
				if(Mathf.Abs(currentRightSpeed) > rightMaxSpeed)
				{
					if(currentRightSpeed < 0) direction = OVERSWIPE_DIRECTION.WANTS_RIGHT;
					else direction = OVERSWIPE_DIRECTION.WANTS_LEFT;
				}
				else if(Mathf.Abs(currentRightSpeed) > rightMinSpeed)
				{
					if(delta.x > 0) direction = OVERSWIPE_DIRECTION.WANTS_RIGHT;
					else direction = OVERSWIPE_DIRECTION.WANTS_LEFT;
				}
				else
				{
					direction = OVERSWIPE_DIRECTION.WANTS_HOLD;
				}




				previewPosition = touch.position;
			}
			else
			{
				if(inputWasDetected)inputWasDetected = false;
			}




			if(useExitPage)
			{
				if (pageIndex > pages.Length - 1)
				{
					showEffectValue = Mathf.Clamp01((pages.Length) - pageIndex);
				}
			}	// useExitPage




			if (useStartExitPage)
			{
				if (pageIndex < 0)
				{
					showEffectValue = 1-Mathf.Clamp01(Mathf.Abs(pageIndex));
				}
			}	// useStartExitPage





			if(debugDirection != null)
			{
				debugDirection.text = direction.ToString ();
			}
			if(debugSpeed != null)
			{
				debugSpeed.text = currentRightSpeed.ToString("F3");
			}
		}	// mobile
	}	// updateInput
	#endregion
	#region доводки


	/// <summary>
	/// Settles pageIndex on a whole page after release. Update calls it each frame while no drag or
	/// gotoPage move is in progress.
	/// </summary>
	public void applySprings()
	{

		int targetPage = Mathf.RoundToInt(pageIndex);
		switch(direction)
		{
		case OVERSWIPE_DIRECTION.WANTS_HOLD:
			targetPage = Mathf.RoundToInt(pageIndex);
			break;
		case OVERSWIPE_DIRECTION.WANTS_LEFT:
			// WANTS_LEFT rounds pageIndex - overSwipeValue. At 1.65 with 0.2 that is
			// RoundToInt(1.45) = 1, so the slider lands on page 1 where HOLD would pick 2.
			targetPage = Mathf.RoundToInt(pageIndex - overSwipeValue);
			break;
		case OVERSWIPE_DIRECTION.WANTS_RIGHT:
			// WANTS_RIGHT rounds pageIndex + overSwipeValue. At 1.35 with 0.2 that is
			// RoundToInt(1.55) = 2.
			targetPage = Mathf.RoundToInt(pageIndex + overSwipeValue);
			break;
		}
		// The lower bound is -1 when useStartExitPage allows pulling off the front, otherwise 0.
		// The upper bound is pages.Length with useExitPage (the fully faded position past the last
		// page), otherwise pages.Length - 1. Max with 0 keeps an empty pages array from giving a
		// negative bound.
		float target = Mathf.Clamp(targetPage, useStartExitPage ? -1 : 0, Mathf.Max(pages.Length - (useExitPage ? 0 : 1), 0)); 
		// The factor is scaled by deltaTime over fixedDeltaTime, so slow frames take bigger steps.
		// With springForce 0.1, an amplifier of 1 and a frame twice the fixed step, pageIndex
		// closes 20% of the remaining gap.
		pageIndex = Mathf.Lerp(pageIndex, target, Mathf.Clamp01(springForce * iosSpeedAmplifier) * Time.deltaTime / Time.fixedDeltaTime);






		// Snapping within 0.001 makes pageIndex exactly equal, so Update stops re-running the
		// layout.
		if(Mathf.Abs(Mathf.Abs(pageIndex) - Mathf.Abs(target)) < .001f)
		{	// если усилия ушли в ноль то не сететь значковыми копиями
			pageIndex = target;
		}




		// While easing off either end, the show effect follows the position directly. At
		// pages.Length or -1 the value reaches 0, and applyShowEffect(float) deactivates the
		// object and raises OnEndHide.
		if(useExitPage)
		{	

		if (pageIndex > pages.Length - 1)
		{
			applyShowEffect(Mathf.Clamp01((pages.Length) - pageIndex));
		}
		}	// useExitPage




		if (useStartExitPage)
		{
			if (pageIndex < 0)
			{
				applyShowEffect(1-Mathf.Clamp01(Mathf.Abs(pageIndex)));
			}
		}	// useStartExitPage
	}	// applySprings

	#endregion
	#region управление без тачей



	public void gotoPageImmediately(int i)
	{
		// Jumps without easing; the layout follows on the next Update.
		pageIndex = i;
	}	// gotoPageImmediately


	/// <summary>
	/// With Magnit Force
	/// </summary>
	/// <param name="i">The index.</param>
	public void gotoPage(int i)
	{
		// The move happens in applyMagnit on later frames, and only while no drag is active; a new
		// drag cancels it.
		magnitPage = i;
		useMagnit = true;
	}	// gotoPage


	public void gotoPreviewPage()
	{
		Debug.Log("gotoPreviewPage");
		// Floor of pageIndex - 1 steps back from a fractional position: both 2.4 and 2.0 go to
		// page 1. The result is clamped to the page range.
		int toPage = Mathf.Clamp( Mathf.FloorToInt(pageIndex - 1 ), 0 , Mathf.Max( 0, pages.Length - 1 ));
		gotoPage(toPage);
	}	// gotoPreviewPage
	public void gotoNextPage()
	{
		Debug.Log("gotoNextPage");
		// Ceil of pageIndex + 1, then clamped to the last page. With 3 pages, 2.0 gives
		// CeilToInt(3) = 3, which clamps to 2.
		int toPage = Mathf.Clamp( Mathf.CeilToInt(pageIndex + 1 ), 0 , Mathf.Max( 0, pages.Length - 1 ));
		gotoPage(toPage);
	}	// gotoNextPage





	/// <summary>
	/// With Magnit Force
	/// </summary>
	public void applyMagnit()
	{
		// Uses the same frame-time scaled Lerp as applySprings but with magnitForce. magnitPage is
		// used as given, without clamping.
		pageIndex = Mathf.Lerp(pageIndex, magnitPage, Mathf.Clamp01(magnitForce * iosSpeedAmplifier) * Time.deltaTime / Time.fixedDeltaTime);




		// Stops within 0.01 and leaves pageIndex where it is. applySprings then takes over and
		// settles it on the rounded page.
		if(Mathf.Abs(Mathf.Abs(pageIndex) - Mathf.Abs(magnitPage)) < .01f)
		{
			useMagnit = false;
		}
	}	// applyMagnit


	[ContextMenu("show")]
	public void show()
	{
		if(mainSlider)
		{
            PlayerPrefs.SetInt("not_first_launch", 1);
		}

		// The object is activated first because a finished hide deactivates it. The page resets to
		// 0 before the fade-in target is set.
		if(!gameObject.activeSelf)gameObject.SetActive(true);
		if(canvasGroup == null)canvasGroup = GetComponent<CanvasGroup>();
		gotoPageImmediately(0);
		showEffectValueTarget = 1;
		if(OnStartShow != null)OnStartShow.Invoke();
	}	// show

	[ContextMenu("hide")]
	public void hide()
	{
		// Only sets the target. applyShowEffect fades out over later frames, then deactivates the
		// object and raises OnEndHide once the value reaches 0.
		showEffectValueTarget = 0;
		if(OnStartHide != null)OnStartHide.Invoke();
	}	// hide
	#endregion

	#region эффекты появления и исчезновения слайдера
	/// <summary>
	/// Applies the current show value to alpha and scale, then steps it toward the target for the
	/// next call, so what is shown lags the stored value by one step.
	/// </summary>
	public void applyShowEffect()
	{
		_alphaAmplifier = alphaAmplifier;
		if(canvasGroup == null)canvasGroup = gameObject.AddComponent<CanvasGroup>();
		if(canvasGroup != null)
		{
			// alphaAmplifier caps the slider's opacity, and otherGroups get the complement. Show
			// value 1 with amplifier 0.8 gives the slider 0.8 and each other group 0.2.
			canvasGroup.alpha = Mathf.Clamp01(showEffectValue) * alphaAmplifier;



			for(int i = 0; i < otherGroups.Length; i++)
			{
				otherGroups[i].alpha = 1-canvasGroup.alpha;
			}

		}
		// Scale runs from 1.1 when hidden to 1.0 when fully shown; a show value of 0.5 gives 1.05.
		if(useShowScaling)GetComponent<RectTransform>().localScale = Vector3.one * (1.1f - .1f * Mathf.Clamp01(showEffectValue));
		// Closes a fixed fraction per call with no frame-time scaling. showSpeed 0.1 on iPhone
		// (amplifier 2) closes 20% of the gap each call.
		showEffectValue = Mathf.Lerp(showEffectValue, showEffectValueTarget, Mathf.Clamp01(showSpeed * iosSpeedAmplifier));




		if(Mathf.Abs(Mathf.Abs(showEffectValue) - Mathf.Abs(showEffectValueTarget)) < .001f)
		{
			showEffectValue = showEffectValueTarget;
			// Reaching 0 deactivates the object, which also runs OnDisable. The activeSelf check
			// means OnEndHide fires only once.
			if(showEffectValueTarget == 0){if(gameObject.activeSelf){gameObject.SetActive(false);Debug.Log("slider OnEndHide");if(OnEndHide != null)OnEndHide.Invoke();}}
			else 
			{
				if(useExitPage)
				{
					// A finished fade-in raises OnEndShow unless useExitPage is on and pageIndex
					// is between the last page and the exit position, for example from 2.0 up to
					// just under 3.0 with 3 pages.
					if(Mathf.Floor(pageIndex) == pages.Length - 1)
					{
						return;
					}
				}
				if(OnEndShow != null)OnEndShow.Invoke();
			}
		}
	}	// applyShowEffect

	/// <summary>
	/// Sets alpha and scale straight from value without touching showEffectValue. applySprings uses
	/// it while easing off either end.
	/// </summary>
	public void applyShowEffect(float value)
	{
		_alphaAmplifier = alphaAmplifier;
		if(canvasGroup == null)canvasGroup = gameObject.AddComponent<CanvasGroup>();
		if(canvasGroup != null)
		{
			canvasGroup.alpha = Mathf.Clamp01(value) * alphaAmplifier;



			for(int i = 0; i < otherGroups.Length; i++)
			{
				otherGroups[i].alpha = 1-canvasGroup.alpha;
			}
		}
		if(useShowScaling)GetComponent<RectTransform>().localScale = Vector3.one * (1.1f - .1f * Mathf.Clamp01(value));

		// A near-zero value hides the object and raises OnEndHide, once, because of the activeSelf
		// guard.
		if(Mathf.Abs(value) < .001f && gameObject.activeSelf)
		{
			gameObject.SetActive(false);
			if(OnEndHide != null)OnEndHide.Invoke();
		}
	}	// applyShowEffect2
	#endregion
}	// CLASS
