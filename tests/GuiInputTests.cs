// The GUI and input helpers the menus rest on, driven by the engine stand-in's mouse, keys and axes frame by frame.
using System;
using System.Collections.Generic;
using System.Linq;
using EX.components;
using UnityEngine;
using Xunit;

public class GuiInputTests
{
	/// <summary>
	/// Runs the assigned action from OnGUI, so a test can place its own controls in the GUI pass;
	/// draw has to be set before that pass, as calling a null delegate throws.
	/// </summary>
	class Drawing : MonoBehaviour
	{
		public Action draw;

		void OnGUI()
		{
			draw();
		}
	}

	static void Draw(Action _draw)
	{
		World.Reset();
		new GameObject("drawing").AddComponent<Drawing>().draw = _draw;
	}

	static GameInput NewInput()
	{
		World.Reset();
		return new GameObject("input").AddComponent<GameInput>();
	}

	/// <summary>
	/// Presses at a point (top-left origin), moves by the offset while held, and releases there.
	/// </summary>
	static void Drag(float _x, float _y, float _dx, float _dy, float _hold = 0f)
	{
		// Mouse y counts up from the bottom, so the top-left y is flipped: with a screen 600 high,
		// y 120 becomes 480.
		Host.MousePosition = new Vector3(_x, Screen.height - _y, 0f);
		Host.MouseButton = true;
		// The first frame sees the button go down; an optional hold then lets time pass with the
		// pointer still, before one frame at the moved point and one after release.
		Host.Frame();
		if (_hold > 0f)
			Host.Run(_hold);
		Host.MousePosition = new Vector3(_x + _dx, Screen.height - _y - _dy, 0f);
		Host.Frame();
		Host.MouseButton = false;
		Host.Frame();
	}

	[Fact]
	public void GuiInputButtonClicksOnceAndADisabledOneSwallowsThePress()
	{
		int clicks = 0, below = 0, returned = 0;
		GuiButton button = new GuiButton(0, 1, 0, "Play", () => clicks++);
		GuiButton under = new GuiButton(1, 1, 0, "Under", () => below++);
		Draw(() =>
		{
			returned += button.Update(100, 100, 200, 50, "button") ? 1 : 0;
			under.Update(90, 90, 220, 70, "button");
		});
		// The press at (150, 120) lies inside both rectangles; only the button drawn first reacts,
		// and its Update returns true once.
		Drag(150, 120, 0, 0);
		Assert.Equal(1, clicks);
		Assert.Equal(1, returned);
		button.enabled = false;
		Drag(150, 120, 0, 0);
		Assert.Equal(1, clicks);
		Assert.Equal(1, returned);
		// The covered button stays untouched even while the one over it is disabled and ignores
		// the press.
		Assert.Equal(0, below);
		// A disabled button is still drawn.
		Assert.Contains(Host.Controls, _c => _c.text == "Play");
	}

	[Fact]
	public void GuiInputToggleFlipsOnceFromItsLabelOrItsBox()
	{
		List<bool> seen = new List<bool>();
		GuiToggleButton toggle = null;
		toggle = new GuiToggleButton(0, 1, 0, "Music", true, () => seen.Add(toggle.Toggled));
		Draw(() => toggle.Update(100, 100, 300, 40, "button"));
		Drag(150, 120, 0, 0);
		// the box is the last 25 pixels, after a gap of 2
		Drag(390, 120, 0, 0);
		// With the rectangle ending at 400, the box spans 375 to 400 and the gap 373 to 375; the
		// press at 374 changes nothing, so the label's flip to false and the box's flip back to
		// true are the only two.
		Drag(374, 120, 0, 0);
		Assert.Equal(new[] { false, true }, seen);
		Assert.True(toggle.Toggled);
		// a disabled one ignores its box too
		toggle.enabled = false;
		Drag(390, 120, 0, 0);
		Assert.Equal(2, seen.Count);
		Assert.True(toggle.Toggled);
		Assert.Contains(Host.Controls, _c => _c.kind == "toggle" && _c.rect.x == 375 && _c.rect.width == 25);
	}

	[Fact]
	public void GuiInputScrollviewFollowsADragInsideUpToItsLimit()
	{
		GameInput input = NewInput();
		GuiScrollview scroll = new GuiScrollview(new Rect(0, 100, 400, 300), 20);
		scroll.MaxScrollY = 150;
		input.OnTouchStart += scroll.TouchStart;
		input.OnTouchUpdate += scroll.TouchUpdate;
		input.OnTouchEnd += scroll.TouchEnd;
		// Moving the finger up by 100 scrolls down by 100; the next such drag is held at
		// MaxScrollY 150, and moving down 60 brings it back to 90.
		Drag(200, 300, 0, -100);
		Assert.Equal(100f, scroll.ScrollPosY);
		Drag(200, 300, 0, -100);
		Assert.Equal(150f, scroll.ScrollPosY);
		Drag(200, 300, 0, 60);
		Assert.Equal(90f, scroll.ScrollPosY);
		// on the scroll bar, then above the view
		Drag(390, 300, 0, 60);
		// The view starts at y 100, so a press at 50 is outside it.
		Drag(200, 50, 0, 60);
		Assert.Equal(90f, scroll.ScrollPosY);
	}

	[Fact]
	public void GuiInputTouchTellsATapFromASwipeAndItsDirection()
	{
		GameInput input = NewInput();
		TouchInformation ended = null;
		input.OnTouchEnd += _ti => ended = _ti;
		Drag(600, 300, 0, 0);
		Assert.True(ended.IsTap && !ended.IsSwipe);
		// slow: 20 pixels in half a second
		Drag(600, 300, 20, 0, 0.5f);
		Assert.True(ended.IsTap);
		List<TouchInformation.ESwipeDirection> directions = new List<TouchInformation.ESwipeDirection>();
		// These are top-left offsets, so negative y reads as Up; in each move the larger component
		// decides the direction.
		foreach (Vector2 move in new[] { new Vector2(200, 30), new Vector2(-200, 30), new Vector2(10, -200), new Vector2(-30, 200) })
		{
			Drag(600, 300, move.x, move.y);
			Assert.False(ended.IsTap);
			directions.Add(ended.GetSwipeDirection());
		}
		Assert.Equal(new[] { TouchInformation.ESwipeDirection.Right, TouchInformation.ESwipeDirection.Left, TouchInformation.ESwipeDirection.Up, TouchInformation.ESwipeDirection.Down }, directions);
		// a finger's drag is extrapolated by half its last step, as the mouse's is
		TouchInformation finger = new TouchInformation(new Touch { position = new Vector2(100, 100) }, 0);
		// A 40-pixel step, half of it 20, puts the extrapolated point at 160.
		finger.Update(new Touch { position = new Vector2(140, 100), phase = TouchPhase.Moved });
		Assert.Equal(new Vector2(160, 100), finger.Extrapolate(false));
	}

	[Fact]
	public void GuiInputKeysFireOnceWhenTheAxisCrossesAndOnReturn()
	{
		World.Reset();
		KeyControls keys = new KeyControls();
		List<string> fired = new List<string>();
		// -0.5 is not enough to fire, a full -1 reads as Up and 1 as Down, each only on the frame
		// the axis gets there; Button1 comes in the frame Return is released.
		foreach (float axis in new[] { -0.5f, -1f, -1f, 1f, 1f, 0f, 0f })
		{
			Host.SetAxis("Vertical", axis);
			// Return goes down in the sixth frame and up in the last
			if (fired.Count == 5)
				Host.PressKey(KeyCode.Return);
			Host.Frame();
			keys.Update();
			fired.Add(string.Join("+", Enum.GetValues<KeyControls.Key>().Where(keys.IsKeyTriggered)));
		}
		Assert.Equal(new[] { "", "Up", "", "Down", "", "", "Button1" }, fired);
	}

	[Fact]
	public void GuiInputObjectPoolReusesWhatWasPutBackAndMakesMoreWhenEmpty()
	{
		int made = 0;
		ObjectPool<object> pool = new ObjectPool<object>(() => { made++; return new object(); }, 2);
		object a = pool.Get(), b = pool.Get();
		Assert.Equal(2, made);
		object c = pool.Get();
		Assert.Equal(3, made);
		pool.Put(b);
		pool.Put(a);
		// Objects come back in the order they were put: b first, then a.
		Assert.Same(b, pool.Get());
		Assert.Same(a, pool.Get());
		// The fourth Get finds the pool empty and makes a fourth distinct object.
		Assert.Equal(4, new[] { a, b, c, pool.Get() }.Distinct().Count());
		Assert.Equal(4, made);
	}
}
