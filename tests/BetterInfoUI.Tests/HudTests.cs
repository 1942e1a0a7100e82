/*
 * Checks the labels the plug-in puts on the HUD: stamina and extra stamina numbers in a container
 * under the stamina bar, and a number under each status bar on a canvas of its own. Each test sets
 * the character's fields or statuses through Game, runs frames with Engine.RunFrame so the labels
 * update, then finds labels by name with Label and compares their text, colour, position and
 * whether they show. All tests share the one loaded game of the "game" collection, and GameTest's
 * constructor resets stamina, height, statuses and the bar image first, so a test that removes or
 * adds objects puts them back in a finally block.
 */
using BetterInfoUI.Framework;
using BetterInfoUI.Services.UI;
using BetterInfoUI.Trackers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Status = CharacterAfflictions.STATUSTYPE;

[Collection("game")]
public sealed class HudTests : GameTest
{
    [Fact]
    public void Stamina_labels_show_the_character_stamina_under_the_bar()
    {
        Game.Character.data.currentStamina = 0.42f;
        Game.Character.data.extraStamina = 0.25f;
        Engine.RunFrame();

        var stamina = Label("StaminaText");
        // The container is a child of the bar itself, so the labels move and hide with the bar.
        Assert.Equal("StaminaTextContainer", stamina.transform.parent.name);
        Assert.True(stamina.transform.parent.parent == Game.Bar.transform);
        // 0.42 against the stub's max stamina of 1 reads as 42. For the colour asserted next, the
        // image is H 1/3, S 0.667, V 0.6 in HSV; scaled to S 0.8 and V 0.78, it converts back to p
        // = 0.78 × 0.2 = 0.156 for red and blue.
        Assert.Equal("42", stamina.text);
        // The bar's image (0.2, 0.6, 0.2) with saturation x1.2 and value x1.3.
        AssertColour(new Color(0.156f, 0.78f, 0.156f), stamina.color);
        // 0.25 of extra stamina gives +25 with two leading spaces, which the assertion keeps
        // exact.
        Assert.Equal("  +25", Label("ExtraStaminaText").text);

        Game.Character.data.extraStamina = 0f;
        Engine.RunFrame();
        // Zero extra stamina hides only that label, through its own active flag.
        Assert.False(Label("ExtraStaminaText").gameObject.activeSelf);
    }

    [Fact]
    public void Stamina_labels_hide_when_passed_out_above_2000_m_or_with_the_bar_image_hidden()
    {
        Engine.RunFrame();
        var container = Label("StaminaText").transform.parent.gameObject;
        Assert.True(container.activeSelf);

        // Passing out turns off the whole container, not only the text.
        Game.Character.data.fullyPassedOut = true;
        Engine.RunFrame();
        Assert.False(container.activeSelf);

        Game.Character.data.fullyPassedOut = false;
        // 2000.9 m still shows and 2001 m hides, so the cut lies between the two; the height goes
        // back to 0 before the next check.
        Game.Character.refs.stats.heightInMeters = 2000.9f;
        Engine.RunFrame();
        Assert.True(container.activeSelf);
        Game.Character.refs.stats.heightInMeters = 2001f;
        Engine.RunFrame();
        Assert.False(container.activeSelf);

        Game.Character.refs.stats.heightInMeters = 0f;
        // Hiding only the bar's inner image, while the bar itself stays active, is enough to hide
        // the container.
        Game.Bar.staminaBar.gameObject.SetActive(false);
        Engine.RunFrame();
        Assert.False(container.activeSelf);
    }

    [Fact]
    public void Without_a_bar_image_the_stamina_colour_follows_the_share_of_max_stamina()
    {
        var image = Game.Bar.staminaBar.GetComponent<Image>();
        // The stub destroys at once, so the very next frame finds no Image on the inner bar.
        Object.Destroy(image);
        try
        {
            // With max stamina 1 these are shares of 20 %, 30 % and 60 %, giving red, yellow and
            // light green.
            foreach (var (stamina, colour) in new[] { (0.2f, new Color(1f, 0.3f, 0.3f)), (0.3f, new Color(1f, 0.92f, 0.016f)), (0.6f, new Color(0.5f, 1f, 0.5f)) })
            {
                Game.Character.data.currentStamina = stamina;
                Engine.RunFrame();
                AssertColour(colour, Label("StaminaText").color);
            }
        }
        finally
        {
            // The destroyed Image still holds its colour field, which the new one copies so later
            // tests see the same green.
            Game.Bar.staminaBar.gameObject.AddComponent<Image>().color = image.color;
        }
    }

    [Fact]
    public void A_bar_that_starts_anew_drops_the_old_labels_and_gets_new_ones()
    {
        Game.SetStatus(Status.Injury, 0.3f);
        Engine.RunFrame();
        var (oldStamina, oldInjury) = (Label("StaminaText"), Label("InjuryText"));
        // BuildBar makes a second StaminaBar, and turning the old one off leaves the fresh one as
        // the only bar that runs.
        var fresh = Game.BuildBar();
        Game.Bar.gameObject.SetActive(false);
        try
        {
            Engine.RunFrame();
            // The old labels now compare equal to null, so they were destroyed, not just hidden.
            Assert.True(oldStamina == null);
            Assert.True(oldInjury == null);
            Assert.True(Label("StaminaText").transform.parent.parent == fresh.transform);
        }
        finally
        {
            // Destroying the fresh bar and turning the old one back on restores the shared game
            // for later tests.
            Object.Destroy(fresh.gameObject);
            Game.Bar.gameObject.SetActive(true);
        }
    }

    [Fact]
    public void A_status_label_follows_its_bar_and_value_and_hides_at_zero()
    {
        Game.SetStatus(Status.Injury, 0.3f);
        Engine.RunFrame();

        var label = Label("InjuryText");
        // Status labels sit on their own canvas rather than under the status bar.
        Assert.Equal("AfflictionTextCanvas", label.transform.parent.name);
        Assert.Equal("30", label.text);
        AssertColour(new Color(1f, 0.3f, 0.3f), label.color);
        var bar = Game.Bar.afflictions[0].transform.position;
        // The label takes the injury bar's x and sits 22 below it.
        Assert.Equal((bar.x, bar.y - 22f), (label.transform.position.x, label.transform.position.y));
        // The injury bar is 30 wide (30 + 70 × 0), yet its label is 40, so the 0.8 share seen for
        // cold does not give this width.
        Assert.Equal(40f, label.GetComponent<RectTransform>().sizeDelta.x);

        Game.SetStatus(Status.Injury, 0f);
        Engine.RunFrame();
        Assert.False(label.gameObject.activeSelf);

        Game.SetStatus(Status.Injury, 0.5f);
        Engine.RunFrame();
        // The same label object comes back with the new value rather than a new label.
        Assert.True(label.gameObject.activeSelf);
        Assert.Equal("50", label.text);
    }

    [Fact]
    public void ChangeBar_makes_a_label_for_an_active_status_that_has_none()
    {
        // Cleanup drops every existing label, so only ChangeBar, with no frame run, can create the
        // cold one.
        GameContext.Get<AfflictionUIService>().Cleanup();
        Game.SetStatus(Status.Cold, 0.2f);
        Game.Bar.ChangeBar();

        var label = Label("ColdText");
        Assert.Equal("20", label.text);
        // 0.8 x the bar's width of 170.
        Assert.Equal(136f, label.GetComponent<RectTransform>().sizeDelta.x);
    }

    [Fact]
    public void A_run_started_line_drops_the_status_labels_and_their_canvas()
    {
        Game.SetStatus(Status.Injury, 0.3f);
        Engine.RunFrame();

        // A line that matches the marker only in lower case leaves the labels in place.
        Debug.Log("run started");
        Assert.NotEmpty(Resources.FindObjectsOfTypeAll<AfflictionTextTracker>());

        // The exact marker, even after a prefix, removes every tracker and the canvas at once,
        // with no frame run.
        Debug.Log("[Game] RUN STARTED");
        Assert.Empty(Resources.FindObjectsOfTypeAll<AfflictionTextTracker>());
        Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<Canvas>(), canvas => canvas.name == "AfflictionTextCanvas");
    }
}
