/*
 * Shows the current chart section name while a practice range plays, driven each frame by the
 * session runner's song time and the practice start and end times. Nothing happens until the
 * runner has started. The first frame past StartTime sets the text and fades it in, later frames
 * swap the text through a fade whenever the section changes, and the first frame past EndTime
 * fades it out and stops all further work. A single _tween field holds whichever fade is running.
 */
using System.Collections.Generic;
using Godot;

namespace Altalor.Gameplay.Hud;

// Names the current chart section during practice. It fades in once the practice range
// has started, cross-fades on each section change and fades out for good at the range's end.
public sealed partial class PracticeSectionText : Label
{
    // 0.5s in and 0.5s out on a section change.
    private const double FadeTime = 0.5;

    private readonly GameplaySession _session;

    private bool _started;
    private bool _ended;
    private int _shownSection = -1;
    private Tween? _tween;

    private PracticeSectionText()
    {
    }

    public PracticeSectionText(GameplaySession session) => _session = session;

    public override void _Ready()
    {
        LabelSettings = new LabelSettings
        {
            Font = Altalor.Ui.Common.Gh3Fonts.Load("fontgrid_title_gh3"),
            FontSize = Altalor.Ui.Common.Gh3Fonts.Size("fontgrid_title_gh3"),
            FontColor = Colors.White,
        };
        AutoTranslateMode = AutoTranslateModeEnum.Disabled;
        HorizontalAlignment = HorizontalAlignment.Center;
        MouseFilter = MouseFilterEnum.Ignore;
        Size = new(1280f, 63f);
        PivotOffset = new(1280f / 2f, 0f);
        Position = new(0f, 160f);
        Scale = new(1.1f, 0.9f);
        // Starts invisible; only the Fade call on practice start makes it appear.
        Modulate = new Color(1, 1, 1, 0);
    }

    public override void _Process(double delta)
    {
        // Once _ended is set, every later frame returns here, so the label never comes back.
        if (_ended || !_session.Runner.Started)
        {
            return;
        }
        double time = _session.Runner.SongTime;
        PracticeSettings practice = _session.Practice;
        int section = SectionAt(time);

        if (!_started)
        {
            if (time > practice.StartTime)
            {
                _started = true;
                _shownSection = section;
                Text = NameOf(section);
                Fade(1f);
            }
            // Returning after the start keeps the section-change check from running on the same
            // frame.
            return;
        }
        if (time > practice.EndTime)
        {
            _ended = true;
            Fade(0f);
            return;
        }
        if (section != _shownSection)
        {
            _shownSection = section;
            // Killing a half-done fade leaves alpha where it was. The new sequence then takes 1.5
            // s: fade out 0.5 s, stay blank 0.5 s, set the captured section's name, fade in 0.5 s.
            _tween?.Kill();
            _tween = CreateTween();
            _tween.TweenProperty(this, "modulate:a", 0f, FadeTime);
            _tween.TweenInterval(FadeTime);
            _tween.TweenCallback(Callable.From(() => Text = NameOf(section)));
            _tween.TweenProperty(this, "modulate:a", 1f, FadeTime);
        }
    }

    private void Fade(float alpha)
    {
        // Replacing the tween lets the final fade-out override any cross-fade that is still
        // running.
        _tween?.Kill();
        _tween = CreateTween();
        _tween.TweenProperty(this, "modulate:a", alpha, FadeTime);
    }

    // The section holding `time`: the latest one starting at or before it.
    private int SectionAt(double time)
    {
        List<YARG.Core.Chart.Section> sections = _session.Chart.Sections;
        int section = 0;
        // Scans from the first section on every call. With sections starting at 0, 10 and 20 s, a
        // time of 15 gives 1. Times before the second section's start, including an empty list,
        // give 0.
        while (section + 1 < sections.Count && sections[section + 1].Time <= time)
        {
            section++;
        }
        return section;
    }

    private string NameOf(int section)
    {
        List<YARG.Core.Chart.Section> sections = _session.Chart.Sections;
        // An index past the list, as with a chart that has no sections, shows an empty name.
        return section < sections.Count ? sections[section].Name : "";
    }
}
