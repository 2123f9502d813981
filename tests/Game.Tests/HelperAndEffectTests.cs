/*
 * Exercises small shared helpers and visual effect components by driving them through the test
 * engine loop. The checks for formatting, score packing and time conversion call static or
 * extension methods directly and compare exact strings or numbers. The component checks build
 * GameObjects by hand and attach a component. They then advance frames with EngineLoop.Frame or
 * EngineLoop.Run and read back transform values or engine logs.
 */
using System;
using System.Text;
using UnityEngine;
using Xunit;

public class HelperAndEffectTests : EngineTest
{
    [Fact]
    public void TimersFormatOnlyTheChosenComponents()
    {
        TimeSpan span = new TimeSpan(1, 2, 5, 7, 120);
        StringBuilder sb = new StringBuilder("old");
        // The builder starts as "old", but the expected text has no trace of it, so FormatTimer
        // replaces the contents. With HOURS as the top component the day is dropped, and SPLITS
        // turns the 120 ms into ".12".
        sb.FormatTimer(span, ExtensionsStringBuilder.TimerComponent.SPLITS, ExtensionsStringBuilder.TimerComponent.HOURS);
        Assert.Equal("02:05:07.12", sb.ToString());
        // The assertions show three fields, each with a trailing space. With a nonzero day the
        // output stops at minutes, while the zero-day span below drops the day and shows seconds
        // instead.
        sb.FormatTimerEvents(span, ExtensionsStringBuilder.TimerComponent.SECONDS, ExtensionsStringBuilder.TimerComponent.DAYS);
        Assert.Equal("1d 02h 05m ", sb.ToString());
        sb.FormatTimerEvents(new TimeSpan(0, 0, 3, 9), ExtensionsStringBuilder.TimerComponent.SECONDS, ExtensionsStringBuilder.TimerComponent.DAYS);
        Assert.Equal("00h 03m 09s ", sb.ToString());
    }

    [Fact]
    public void SafeFormatKeepsABadFormatAndLogsTheError()
    {
        Assert.Equal("2 coins", ExtensionsStringBuilder.SafeFormat("{0} coins", 2));
        // Index 1 has no matching argument, so formatting throws internally. SafeFormat returns
        // the pattern untouched and records the exception in the engine error log, which is
        // checked next.
        Assert.Equal("{1} coins", ExtensionsStringBuilder.SafeFormat("{1} coins", 2));
        Assert.Contains(EngineLoop.Errors, e => e.Contains("FormatException"));
        // A null pattern yields an empty string rather than an exception.
        Assert.Equal("", ExtensionsStringBuilder.SafeFormat(null, 2));
    }

    [Fact]
    public void ScoresPackScoreCharacterAndHat()
    {
        long raw = CharacterDefines.EncodeScore(100, 3, HatDefines.HatId.PLACEHOLDER_2);
        // The exact packed value is pinned, so any change to the bit layout fails here before the
        // round trip is checked.
        Assert.Equal(409650L, raw);
        CharacterDefines.DecodeScore(raw, out int score, out int character, out HatDefines.HatId hat);
        Assert.Equal((100, 3, HatDefines.HatId.PLACEHOLDER_2), (score, character, hat));
        // The single-argument overload returns only the score part.
        Assert.Equal(100, CharacterDefines.DecodeScore(raw));

        // Scores from 2^19 up survive the shift; hat bits of 9 and up decode as no hat.
        CharacterDefines.DecodeScore(CharacterDefines.EncodeScore(59999000, 0, HatDefines.HatId.NONE) | 12, out score, out character, out hat);
        Assert.Equal((59999000, 0, HatDefines.HatId.NONE), (score, character, hat));
    }

    [Fact]
    public void JsMillisRoundTripFromTheUnixEpoch()
    {
        // A fixed UTC instant keeps the expected millisecond count independent of the machine's
        // time zone.
        DateTime utc = new DateTime(2026, 12, 14, 9, 30, 0, DateTimeKind.Utc);
        Assert.Equal(1797240600000L, utc.ToJsMillis());
        Assert.Equal(utc, 1797240600000L.JsMillisecondsToDateTime());
        // Converting to local time must not change the result, so ToJsMillis counts from the epoch
        // in UTC whatever the Kind.
        Assert.Equal(utc.ToJsMillis(), utc.ToLocalTime().ToJsMillis());
    }

    [Fact]
    public void ShakeStartsOnEnableOnlyWhenSetOffsetsFromTheLoadPositionAndSettles()
    {
        GameObject go = new GameObject("shaken");
        // The object is kept inactive while the private settings are written, so OnEnable later
        // sees the final values.
        go.SetActive(false);
        go.transform.localPosition = new Vector3(2f, 3f, 0f);
        AnimateShake shake = go.AddComponent<AnimateShake>();
        // Writes private serialized fields through reflection; if a field is renamed, GetField
        // returns null and the test throws.
        void Set(string field, object value) => typeof(AnimateShake).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(shake, value);
        Set("m_magnitude", 1f);
        Set("m_period", 0.2f);
        Set("m_time", 0.5f);
        go.SetActive(true);
        EngineLoop.Frame();
        // m_triggerOnEnabled is still false, so enabling alone leaves the position at its loaded
        // x.
        Assert.Equal(2f, go.transform.localPosition.x);
        shake.StartShake();
        EngineLoop.Frame();
        Assert.NotEqual(2f, go.transform.localPosition.x);
        EngineLoop.Run(1f);
        // After one second, well past the 0.5 s shake time, the transform is back exactly at its
        // load position, not merely near it.
        Assert.Equal(new Vector3(2f, 3f, 0f), go.transform.localPosition);

        // With the trigger flag set, toggling the object off and on starts a new shake without a
        // call to StartShake.
        Set("m_triggerOnEnabled", true);
        go.SetActive(false);
        go.SetActive(true);
        EngineLoop.Frame();
        Assert.NotEqual(2f, go.transform.localPosition.x);
    }

    [Fact]
    public void SquashStretchesThenSpringsBack()
    {
        GameObject parent = new GameObject("parent");
        GameObject go = new GameObject("squash");
        go.transform.SetParent(parent.transform);
        new GameObject("child").transform.SetParent(go.transform);
        SquashAndStretch squash = go.AddComponent<SquashAndStretch>();
        // The assertions show 90 as the angle of the stretch axis and 0.5 as the extra stretch,
        // giving a y scale of 1.5.
        squash.Squash(90f, 0.5f);
        EngineLoop.Frame();
        EngineLoop.Frame();
        Assert.Equal(1.5f, go.transform.localScale.y, 3);
        // x shrinks to the reciprocal of y, so x times y stays 1.
        Assert.Equal(1f / 1.5f, go.transform.localScale.x, 3);
        Assert.Equal(90f, go.transform.eulerAngles.z, 3);
        // The child's world rotation stays at zero, so it is counter-rotated against its parent's
        // 90 degree turn.
        Assert.Equal(0f, squash.Child.eulerAngles.z, 3);
        EngineLoop.Run(5f);
        // Five seconds let the spring settle back to unit scale, checked to two decimals.
        Assert.Equal(1f, go.transform.localScale.y, 2);
    }

    [Fact]
    public void NextSceneLoadsOnceAfterFiveSeconds()
    {
        NextScene next = new GameObject("loader").AddComponent<NextScene>();
        EngineLoop.Run(4.9f);
        Assert.True(next.gameObject.activeSelf);
        // Crossing five seconds deactivates the loader. The log holds exactly one load request, so
        // the timer does not fire twice.
        EngineLoop.Run(0.2f);
        Assert.False(next.gameObject.activeSelf);
        Assert.Single(Debug.Recent.FindAll(l => l.Contains("LoadSceneAsync: main")));
    }

    [Fact]
    public void EmissionSwitchesThroughParticleChildrenOnly()
    {
        ParticleSystem root = new GameObject("root").AddComponent<ParticleSystem>();
        ParticleSystem child = new GameObject("child").AddComponent<ParticleSystem>();
        GameObject plain = new GameObject("plain");
        ParticleSystem underPlain = new GameObject("underPlain").AddComponent<ParticleSystem>();
        child.transform.SetParent(root.transform);
        plain.transform.SetParent(root.transform);
        underPlain.transform.SetParent(plain.transform);
        root.EnableEmission(false);
        Assert.False(root.enableEmission);
        Assert.False(child.enableEmission);
        // A system under a plain GameObject keeps emitting, because the walk only goes down
        // through children that carry a ParticleSystem.
        Assert.True(underPlain.enableEmission);
    }
}
