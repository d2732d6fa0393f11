using Microsoft.Xna.Framework;
using SixChambersDeep.Audio;
using SixChambersDeep.Entities;
using SixChambersDeep.Gym;
using SixChambersDeep.Input;
using SixChambersDeep.Levels;

namespace SixChambersDeep.Flow;

/// <summary>
/// The shell around the simulation: title, play, pause, and the ending. A scene is created per run and
/// never reused, which is how a restarted run cannot inherit what the last one collected or spent.
/// </summary>
public sealed class GameFlow
{
    public FlowState State { get; private set; } = FlowState.Title;
    public GymScene? Scene { get; private set; }
    public Menu<TitleChoice> TitleMenu { get; }
    public Menu<PauseChoice> PauseMenu { get; }

    /// <summary>
    /// Buttons held across a transition into play belong to the earlier screen and stay out of the
    /// scene's read until released.
    /// </summary>
    private InputButtons _swallowed;

    /// <summary>
    /// Which game pad's buttons prompts name. Xbox's by default.
    /// </summary>
    public ButtonStyle PadStyle { get; set; } = ButtonStyle.Xbox;

    /// <summary>
    /// Whether prompts name game pad buttons rather than keys.
    /// </summary>
    public bool UsingGamePad { get; set; }

    public ButtonStyle Prompts => UsingGamePad ? PadStyle : ButtonStyle.Keyboard;
    public float StateTime { get; private set; }

    /// <summary>
    /// What the flow has to say for itself this update. Cleared on entry to <see cref="Update"/>, so it
    /// holds the last update's sounds only.
    /// </summary>
    public List<SoundEvent> Sounds { get; } = [];

    /// <summary>
    /// True once the title screen's quit choice has been confirmed. The flow does not touch the process
    /// itself, so the game decides how a quit is asked for rather than the flow.
    /// </summary>
    public bool QuitRequested { get; private set; }

    /// <summary>
    /// The moment after arriving on the ending screen during which press-to-continue is ignored, so a
    /// button held from deep in the run cannot carry the player straight back out.
    /// </summary>
    public const float EndingInputDelay = 1.5f;

    /// <summary>
    /// `canQuit` leaves the title's quit entry out entirely. `startLevel`, when given, starts a run on that
    /// level straight away instead of showing the title.
    /// </summary>
    public GameFlow(
        LdtkWorld world, bool canQuit = true, string? startLevel = null) {
        _world = world;
        _startLevel = startLevel;
        IReadOnlyList<(string Text, TitleChoice Choice)> options = canQuit
            ? [("START", TitleChoice.Start), ("QUIT", TitleChoice.Quit)]
            : [("START", TitleChoice.Start)];
        TitleMenu = new Menu<TitleChoice>(options);

        PauseMenu = new Menu<PauseChoice>([
            ("RESUME", PauseChoice.Resume),
            ("RESTART ROOM", PauseChoice.RestartRoom),
            ("QUIT TO TITLE", PauseChoice.QuitToTitle)
        ]);

        // A start level skips the title and begins a run at once.
        if (startLevel is not null)
            StartRun();
    }

    public void Update(in InputSnapshot input, float dt)
    {
        Sounds.Clear();
        StateTime += dt;
        FlowState origin = State;

        switch (State)
        {
            case FlowState.Title:
                TitleChoice? chosen = TitleMenu.Update(input);
                MenuSounds(TitleMenu.Moved, chosen is not null);

                if (chosen == TitleChoice.Start)
                    StartRun();
                else if (chosen == TitleChoice.Quit)
                    QuitRequested = true;
                break;

            case FlowState.Playing:
                var game = Scene!;

                // A swallowed button stays swallowed until it is released, so the scene never reads a
                // press it did not see begin.
                _swallowed &= input.Held;
                var held = new InputSnapshot(input.MoveVector, input.Held & ~_swallowed, input.Pressed & ~_swallowed);

                // No pausing once the room is cleared or the run is complete.
                if (input.PausePressed && !game.IsCleared && !game.IsComplete)
                {
                    PauseMenu.Reset();
                    ChangeState(FlowState.Paused);
                }
                else
                {
                    game.Update(held, dt);
                    Sounds.AddRange(game.Sounds);

                    if (game.IsComplete)
                        ChangeState(FlowState.Ending);
                }
                break;

            case FlowState.Paused:
                if (input.PausePressed)
                {
                    ChangeState(FlowState.Playing);
                    break;
                }

                PauseChoice? paused = PauseMenu.Update(input);
                MenuSounds(PauseMenu.Moved, paused is not null);

                if (paused == PauseChoice.Resume)
                    ChangeState(FlowState.Playing);
                else if (paused == PauseChoice.RestartRoom)
                {
                    Scene!.RestartRoom();
                    ChangeState(FlowState.Playing);
                }
                else if (paused == PauseChoice.QuitToTitle)
                    GoToTitle();
                break;

            case FlowState.Ending:
                if (StateTime >= EndingInputDelay && (input.MenuConfirmPressed || input.PausePressed))
                {
                    MenuSounds(moved: false, chosen: true);
                    GoToTitle();
                }
                break;
        }

        // A press that opened a screen, or a run that began on one, swallows every button held across
        // the boundary, so the scene only ever reads an edge it watched happen rather than a hold it
        // inherited.
        if (State == FlowState.Playing && origin != FlowState.Playing)
            _swallowed = input.Held;
    }

    /// <summary>Starts a run when there is none, then walks forward by <paramref name="offset"/> rooms.</summary>
    public void SkipRooms(int offset)
    {
        if (Scene is null) StartRun();
        Scene!.SkipRooms(offset);
    }

    /// <summary>Starts a run when there is none, then grants every tool.</summary>
    public void GrantAllTools()
    {
        if (Scene is null) StartRun();
        Scene!.GrantAllTools();
    }

    private void StartRun()
    {
        Scene = new GymScene(_world, _startLevel);
        ChangeState(FlowState.Playing);
    }

    private void GoToTitle()
    {
        // Dropping the scene is the whole of the run state's lifecycle: the next run is constructed
        // afresh rather than asked to clean up after this one.
        Scene = null;
        TitleMenu.Reset();
        ChangeState(FlowState.Title);
    }

    private void ChangeState(FlowState state)
    {
        State = state;
        StateTime = 0f;
    }

    private readonly LdtkWorld _world;
    private readonly string? _startLevel;

    // Menu feedback has no place in the world, so it sits at the centre of the screen.
    private void MenuSounds(bool moved, bool chosen)
    {
        Vector2 place = new(160f, 90f);

        if (chosen) Sounds.Add(new SoundEvent(SoundCue.MenuSelect, place));
        else if (moved) Sounds.Add(new SoundEvent(SoundCue.MenuMove, place));
    }
}
