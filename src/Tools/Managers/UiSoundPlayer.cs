/*
 * Builds short noise-based hover and click sounds at start-up and plays them through one shared
 * mixer on a WASAPI output that opens lazily. Initialize attaches app-wide class handlers for
 * Button and ListBoxItem, which pass hover and press events through throttles into Play. Play
 * scales a random variation by the user's volume and adds it to the mixer. SetActive opens or
 * closes the device, and an unrequested playback stop drops the current output so the next sound
 * reopens it.
 */
using EVLAREL.ZenneVel.Models.Settings;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.Runtime.Versioning;

namespace EVLAREL.ZenneVel.Tools.Managers;

/// <summary>
/// Синтез и воспроизведение звуков интерфейса.
/// Звуки синтезируются в памяти при инициализации в нескольких вариантах и выбираются
/// случайно. Воспроизведение идёт через WASAPI Shared с event sync и низкой задержкой.
/// </summary>
public static class UiSoundPlayer
{
    private const int SampleRate = 44100;
    private const int LatencyMs = 20;

    // Максимальный уровень, оставляющий запас до клиппинга.
    private const float MaxVolume = 0.85f;
    private const double VolumeRangeDb = 25;
    private const int VariationCount = 5;

    private static readonly TimeSpan HoverThrottle = TimeSpan.FromMilliseconds(30);
    private static readonly TimeSpan HoverMuteAfterClick = TimeSpan.FromMilliseconds(150);
    private static readonly TimeSpan OpenRetryDelay = TimeSpan.FromMinutes(1);

    // WaveFormat float 44100/моно.
    // ReadFully - без входов микшер отдаёт тишину, и вывод не останавливается.
    private static readonly MixingSampleProvider Mixer = new(WaveFormat.CreateIeeeFloatWaveFormat(SampleRate, 1))
    {
        ReadFully = true,
    };

    // Состояние output - под lock: его читает и меняет и UI-тред (SetActive/Play),
    // и тред NAudio (PlaybackStopped).
    private static readonly object Sync = new();
    private static float[][] _hoverSounds = [];
    private static float[][] _clickSounds = [];
    private static UserSettings? _userSettings;
    private static Action<string>? _logError;
    private static WasapiPlayer? _output;
    private static bool _isActive;
    private static DateTime _lastHover = DateTime.MinValue;
    private static DateTime _lastClick = DateTime.MinValue;

    // При ошибке открытия output не пытаемся заново на каждый hover, но и не отключаем
    // звуки навсегда - устройство могут переподключить,
    // и через минуту следующий звук откроет его повторно.
    private static DateTime _nextOpenAttempt = DateTime.MinValue;
    private static bool _isOpenErrorLogged;

    /// <summary>
    /// Runs only once and only on Windows, because _userSettings is assigned nowhere else.
    /// Variations use seeds 1 to 5, so each variation is the same on every run.
    /// </summary>
    public static void Initialize(UserSettings userSettings, Action<string>? logError = null)
    {
        if (!OperatingSystem.IsWindows() || _userSettings is not null)
        {
            return;
        }

        _userSettings = userSettings;
        _logError = logError;
        _hoverSounds = Enumerable.Range(1, VariationCount).Select(CreateHoverSound).ToArray();
        _clickSounds = Enumerable.Range(1, VariationCount).Select(CreateClickSound).ToArray();

        InputElement.PointerEnteredEvent.AddClassHandler<Button>(
            (button, _) => OnHover(button), RoutingStrategies.Direct | RoutingStrategies.Bubble);
        InputElement.PointerEnteredEvent.AddClassHandler<ListBoxItem>(
            (item, _) => OnHover(item), RoutingStrategies.Direct | RoutingStrategies.Bubble);
        Button.ClickEvent.AddClassHandler<Button>(
            (button, _) => OnClick(button), RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // ListBoxItem не поднимает Click — выбор ставится по pointer-press, поэтому
        // клик звучит здесь, включая уже обработанные события.
        InputElement.PointerPressedEvent.AddClassHandler<ListBoxItem>(
            (item, _) => OnClick(item), RoutingStrategies.Bubble, handledEventsToo: true);
    }

    /// <summary>
    /// Does nothing before Initialize. Activation opens the device at once, so a failure is logged
    /// here rather than on the first sound; deactivation releases the device and drops queued
    /// sounds.
    /// </summary>
    public static void SetActive(bool isActive)
    {
        if (!OperatingSystem.IsWindows() || _userSettings is null)
        {
            return;
        }

        lock (Sync)
        {
            _isActive = isActive;
            if (isActive)
            {
                StartOutput();
            }
            else
            {
                StopOutput();
            }
        }
    }

    private static void OnHover(InputElement element)
    {
        var now = DateTime.UtcNow;

        // RepeatButton and disabled elements stay silent; hovers closer than 150 ms after a click
        // or 30 ms after the previous hover are dropped.
        if (element is RepeatButton ||
            !element.IsEffectivelyEnabled ||
            now - _lastClick < HoverMuteAfterClick ||
            now - _lastHover < HoverThrottle)
        {
            return;
        }

        _lastHover = now;
        Play(Pick(_hoverSounds));
    }

    private static void OnClick(InputElement element)
    {
        if (element is RepeatButton || !element.IsEffectivelyEnabled)
        {
            return;
        }

        PlayClick();
    }

    /// <summary>
    /// Воспроизводит звук клика; hover-звуки сразу после него приглушаются.
    /// </summary>
    public static void PlayClick()
    {
        // Stamped before Play, even when the sound is then skipped, so the hover mute still
        // applies while sounds are off.
        _lastClick = DateTime.UtcNow;
        Play(Pick(_clickSounds));
    }

    private static void Play(float[] sound)
    {
        // Non-Windows, sounds disabled in settings, or an empty array (the case before Initialize)
        // make this a no-op.
        if (!OperatingSystem.IsWindows() ||
            sound.Length == 0 ||
            _userSettings is not { } userSettings ||
            !userSettings.IsUiSoundsEnabled)
        {
            return;
        }

        // Шкала громкости логарифмическая: 0..100 покрывает VolumeRangeDb дБ.
        var volumePercent = Math.Clamp(userSettings.UiSoundsVolume, 0, 100);
        if (volumePercent == 0)
        {
            return;
        }

        // With v the clamped percentage, gain = 0.85² · 10^((v − 100)/100 · 25/20): 100 gives
        // 0.7225, 50 gives −12.5 dB ≈ 0.171, and 1 gives −24.75 dB ≈ 0.042; 0 has already
        // returned, so it means silence rather than −25 dB.
        var gain = (float)(MaxVolume * MaxVolume * Math.Pow(10, ((volumePercent - 100) / 100.0 * VolumeRangeDb) / 20));

        lock (Sync)
        {
            if (!_isActive || !StartOutput())
            {
                return;
            }
        }

        // A new provider for each play keeps its own read position over the shared, unmodified
        // array, so overlapping plays of one variation mix independently.
        Mixer.AddMixerInput(new SoundSampleProvider(sound, gain, Mixer.WaveFormat));
    }

    /// <summary>
    /// Callers hold Sync. Returns true when a device is already open; inside the retry window it
    /// fails fast without touching the device.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static bool StartOutput()
    {
        if (_output is not null)
        {
            return true;
        }

        if (DateTime.UtcNow < _nextOpenAttempt)
        {
            return false;
        }

        WasapiPlayer? output = null;
        try
        {
            output = new WasapiPlayerBuilder()
                .WithSharedMode()
                .WithEventSync()
                .WithLatency(LatencyMs)
                .Build();
            output.PlaybackStopped += OnPlaybackStopped;
            output.Init(Mixer.ToWaveProvider());
            output.Play();

            _output = output;
            _isOpenErrorLogged = false;
            return true;
        }
        catch (Exception exception)
        {
            // A partly built player is disposed and not kept; only the first failure in a row is
            // logged, and success re-arms the log.
            output?.Dispose();
            if (!_isOpenErrorLogged)
            {
                _logError?.Invoke($"Не удалось открыть аудиоустройство для звуков интерфейса: {exception.Message}");
            }

            _isOpenErrorLogged = true;
            _nextOpenAttempt = DateTime.UtcNow + OpenRetryDelay;
            return false;
        }
    }

    /// <summary>
    /// Callers hold Sync. The field is cleared and the handler detached before Stop, so this
    /// deliberate stop skips OnPlaybackStopped. Clearing mixer inputs keeps half-played sounds from
    /// resuming when a device reopens.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static void StopOutput()
    {
        if (_output is not { } output)
        {
            return;
        }

        _output = null;
        output.PlaybackStopped -= OnPlaybackStopped;
        output.Stop();
        output.Dispose();
        Mixer.RemoveAllMixerInputs();
    }

    /// <summary>
    /// Reached only for stops not made by StopOutput. A sender other than the current output is
    /// stale and ignored; for the current one the field is cleared without setting a retry delay,
    /// so the next Play reopens a device at once.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static void OnPlaybackStopped(object? sender, StoppedEventArgs e)
    {
        if (e.Exception is { } exception)
        {
            _logError?.Invoke($"Вывод звуков интерфейса прерван: {exception.Message}");
        }

        WasapiPlayer? finishedOutput;
        lock (Sync)
        {
            if (!ReferenceEquals(sender, _output) || _output is null)
            {
                return;
            }

            finishedOutput = _output;
            _output = null;
            finishedOutput.PlaybackStopped -= OnPlaybackStopped;
            Mixer.RemoveAllMixerInputs();
        }

        // Событие может прийти на аудиотреде; COM-объект освобождаем уже после выхода из lock.
        _ = Task.Run(finishedOutput.Dispose);
    }

    private static float[] Pick(float[][] variations) =>
        variations.Length == 0 ? [] : variations[Random.Shared.Next(variations.Length)];

    private static float[] CreateHoverSound(int seed) => CreateHits(
        26,
        seed,
        0.07,
        [(5600, 3, 1), (3600, 2.5, 0.55), (1100, 2, 0.25)],
        (5600, 25, 0.35),
        9000,
        7,
        0.06,
        [(0.3, 1, 1.2)]);

    private static float[] CreateClickSound(int seed) => CreateHits(
        34,
        seed,
        0.11,
        [(3200, 2.5, 1), (1800, 2.5, 0.7), (700, 2, 0.35)],
        (1800, 6, 0.2),
        6000,
        9,
        0.07,
        [(0.3, 1, 1.6)]);

    // Шумовые удары с огибающей и общим хвостом, окрашенные полосовыми фильтрами и
    // сглаженные двухполюсным НЧ-фильтром; конец плавно затухает, результат
    // нормализуется к peak.
    private static float[] CreateHits(
        double durationMs,
        int seed,
        double peak,
        (double Frequency, double Q, double Gain)[] color,
        (double Frequency, double Q, double Gain) body,
        double cutoff,
        double tailTau,
        double tailLevel,
        (double Time, double Gain, double Decay)[] hits)
    {
        // Truncates: 44100 · 26 / 1000 = 1146.6 gives 1146 hover samples, and the 34 ms click
        // gives 1499.
        var count = (int)(SampleRate * durationMs / 1000);
        var random = new Random(seed);
        var excitation = new double[count];

        foreach (var (hitTime, hitGain, hitDecay) in hits)
        {
            // Hit time is jittered by up to 0.6 ms and level by ±8%: a hit at 0.3 ms starts
            // between samples 13 and 39, at 0.92 to 1.08 of hitGain.
            var start = (int)(SampleRate * (hitTime + random.NextDouble() * 0.6) / 1000);
            var amplitude = hitGain * (0.92 + random.NextDouble() * 0.16);
            for (var index = start; index < count; index++)
            {
                var time = (index - start) * 1000.0 / SampleRate;
                // Time is in ms. The main decay ramps up linearly over 0.15 ms, and the tail ramps
                // over 1 ms and decays with tailTau; the sum scales white noise in −1..1, and
                // overlapping hits add.
                var envelope = Math.Exp(-time / hitDecay) * Math.Min(1, time / 0.15) +
                               tailLevel * Math.Exp(-time / tailTau) * Math.Min(1, time);
                excitation[index] += (random.NextDouble() * 2 - 1) * envelope * amplitude;
            }
        }

        var filters = color.Select(c => (new Bandpass(c.Frequency, c.Q), c.Gain)).ToArray();
        var bodyFilter = new Bandpass(body.Frequency, body.Q);
        // One-pole low-pass coefficient; running two in series below gives the two-pole smoother.
        // For 9000 Hz, 1 − e^(−2π·9000/44100) ≈ 1 − 0.277 = 0.723.
        var alpha = 1 - Math.Exp(-2 * Math.PI * cutoff / SampleRate);
        double forward = 0, signal = 0;
        var values = new double[count];
        for (var index = 0; index < count; index++)
        {
            var sample = bodyFilter.Process(excitation[index]) * body.Gain;
            foreach (var (filter, gain) in filters)
            {
                sample += filter.Process(excitation[index]) * gain;
            }

            forward += alpha * (sample - forward);
            signal += alpha * (forward - signal);
            values[index] = signal;
        }

        // 176 samples is about 4 ms. The last sample is scaled by 0/176 and the 176th from the end
        // by 175/176, so the sound ends at zero; both sound lengths exceed this.
        const int tailLength = 176;
        for (var position = 0; position < tailLength; position++)
        {
            values[^(1 + position)] *= (double)position / tailLength;
        }

        // The largest absolute sample is set to peak, so filter gains shape only the timbre, and
        // loudness comes from peak and the volume gain.
        var maxAmplitude = values.Max(Math.Abs);
        return values.Select(v => (float)(v / maxAmplitude * peak)).ToArray();
    }

    // Bandpass с усилением 0 dB на пике (Audio EQ Cookbook).
    private sealed class Bandpass
    {
        private readonly double _b0;
        private readonly double _a0;
        private readonly double _a1;
        private readonly double _a2;
        private double _x1;
        private double _x2;
        private double _y1;
        private double _y2;

        /// <summary>
        /// With alpha = sin(w0)/(2q), the coefficients are b0 = alpha, b1 = 0 and b2 = −alpha, so
        /// only b0 is stored; for 5600 Hz, w0 ≈ 0.798 rad. History starts at zero for each new
        /// filter.
        /// </summary>
        public Bandpass(double frequency, double q)
        {
            var w0 = 2 * Math.PI * frequency / SampleRate;
            var sinW = Math.Sin(w0);
            var alpha = sinW / (2 * q);
            _b0 = alpha;
            _a0 = 1 + alpha;
            _a1 = -2 * Math.Cos(w0);
            _a2 = 1 - alpha;
        }

        public double Process(double x)
        {
            var y = (_b0 * x - _b0 * _x2 - _a1 * _y1 - _a2 * _y2) / _a0;
            _x2 = _x1;
            _x1 = x;
            _y2 = _y1;
            _y1 = y;
            return y;
        }
    }

    /// <summary>
    /// Returns fewer samples than asked once the array runs out, then 0. That is how NAudio's
    /// MixingSampleProvider knows to drop the input. The format is the mixer's own, which
    /// AddMixerInput requires to match; with 1146 samples and 512-sample reads the results are 512,
    /// 512, 122.
    /// </summary>
    private sealed class SoundSampleProvider(float[] samples, float gain, WaveFormat format) : ISampleProvider
    {
        private int _position;

        public WaveFormat WaveFormat { get; } = format;

        public int Read(Span<float> buffer)
        {
            var count = Math.Min(buffer.Length, samples.Length - _position);
            var source = samples.AsSpan(_position, count);
            for (var i = 0; i < count; i++)
            {
                buffer[i] = source[i] * gain;
            }

            _position += count;
            return count;
        }
    }
}
