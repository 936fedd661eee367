// ButtonControl: a click reaches Main's current state through Main.Send; its bindings follow Main's data.
using System.Collections.Generic;
using DalriVex.FlatArmy;
using DalriVex.FSM;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace FlatArmy.Tests
{
    public class UiTests
    {
        class ButtonProbeState : State
        {
            public readonly List<string> Events = new List<string>();

            public override string Event(string name, params object[] args)
            {
                Events.Add(name);
                return base.Event(name, args);
            }
        }

        [Fact]
        public void ButtonControlClickReachesTheCurrentStateAndFollowsItsEnabledAndVisibleKeys()
        {
            EngineLoop.Reset();
            if (Main.Instance == null)
                new GameObject("Main").AddComponent<Main>();
            var state = new ButtonProbeState();
            Main.Instance.StateMachine.Add(state);
            Main.Instance.StateMachine.ChangeState("ButtonProbeState");
            var events = new GameObject("EventSystem").AddComponent<EventSystem>();

            // Fields are set before the button is enabled, as a scene loads them.
            var go = new GameObject("play");
            go.AddComponent<RectTransform>();
            go.SetActive(false);
            var button = go.AddComponent<ButtonControl>();
            button.dataName = "ui_test_play";
            go.SetActive(true);
            var inside = new PointerEventData(events) { position = go.transform.position };
            var outside = new PointerEventData(events) { position = new Vector2(500f, 500f) };

            button.OnPointerDown(inside);
            button.OnPointerUp(inside);
            Assert.Equal(new[] { "ui_test_play" }, state.Events);

            // A release outside the button's rectangle is no click.
            button.OnPointerDown(inside);
            button.OnPointerUp(outside);
            Assert.Single(state.Events);

            System.Console.WriteLine("DBG before: active=" + go.activeSelf + " inH=" + go.activeInHierarchy + " main=" + Main.Instance.GetInstanceID() + " bcdata=" + (typeof(ButtonControl).GetProperty("Model", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(button) == Main.Instance.Data) + " bound=" + typeof(ButtonControl).GetField("bound", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(button));
            Main.Instance.Data.Set(ButtonControl.GetEnabledKey("ui_test_play"), false);
            System.Console.WriteLine("DBG after: inter=" + button.interactable + " val=" + Main.Instance.Data.Get(ButtonControl.GetEnabledKey("ui_test_play")));
            Assert.False(button.interactable);
            button.OnPointerDown(inside);
            button.OnPointerUp(inside);
            Assert.Single(state.Events);

            Main.Instance.Data.Set(ButtonControl.GetVisibleKey("ui_test_play"), false);
            Assert.False(go.activeSelf);
            Main.Instance.Data.Set(ButtonControl.GetVisibleKey("ui_test_play"), true);
            Main.Instance.Data.Set(ButtonControl.GetEnabledKey("ui_test_play"), true);
            Assert.True(go.activeSelf);
            Assert.True(button.interactable);
            button.OnPointerDown(inside);
            button.OnPointerUp(inside);
            Assert.Equal(new[] { "ui_test_play", "ui_test_play" }, state.Events);
        }
    }
}
