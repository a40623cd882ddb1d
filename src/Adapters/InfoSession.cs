/*
 * Runs once per frame from the ticker. It first keeps the page installed and drains its messages,
 * and does nothing more until the page reports Ready. After that it syncs held keys, then runs the
 * facts check. That check may start or continue a generator-based build that advances a roughly 2
 * ms slice each frame. While a build runs, or the page install check runs, nothing else is sent.
 * Otherwise a frame does either the base counts or the live readings, never both. Each send is
 * paired with a schedule or version tracker so unchanged data is not resent. PageReloaded marks
 * everything unsent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GameCore.HotUpdate.Battle.Logic;
using InfoPack.Core;

namespace InfoPack.Adapters
{
    /// <summary>
    /// The page and the game's state, held together across frames. It reads the game's
    /// loaded data and publishes it to the page: the whole-page facts, the base's counts,
    /// where items are kept, what is wanted and how fast the player's stats drain. It
    /// changes none of the game's state.
    /// </summary>
    internal sealed class InfoSession
    {
        // How often the facts, the counts and the live readings are checked.
        private const float CheckSeconds = 2f;

        /// <summary>
        /// A four-hour window in seconds: 3600 × 4 = 14400.
        /// </summary>
        private const int DrainWindowSeconds = 3600 * 4;
        /// <summary>
        /// Thirty minutes in seconds, 1800, passed to StatDrain with the window.
        /// </summary>
        private const int DrainMinimumSeconds = 30 * 60;
        /// <summary>
        /// The stat key handed to _drain.PerHour for the food forecast.
        /// </summary>
        private const int Satiety = 1;

        /// <summary>
        /// Work a facts build does each tick before it yields. The build runs across
        /// frames rather than in one go, so no single frame carries the whole of it.
        /// </summary>
        private static readonly long SliceTicks = Stopwatch.Frequency * 2 / 1000;

        private Features _features;
        private readonly TipKeys _keys;
        private readonly WebPage _page;
        private readonly GameTableReader _tables;
        private readonly GameTextReader _text;
        private readonly Action<string> _log;

        private readonly Stopwatch _clock = Stopwatch.StartNew();
        // The schedule the base's counts are refreshed on.
        private readonly CountRefresh _counts = new CountRefresh(CheckSeconds);
        // The facts only follow a changed world, language, player or setting, so that
        // check keeps its own schedule.
        private readonly FactsSchedule _factsSchedule = new FactsSchedule(CheckSeconds);

        // Which held keys the page has been sent.
        private readonly KeySync _keySync = new KeySync();

        private readonly CountRefresh _wanted = new CountRefresh(CheckSeconds);
        // How fast each stat is draining, reset whenever the loaded world changes.
        private readonly StatDrain _drain = new StatDrain(DrainWindowSeconds, DrainMinimumSeconds);
        private readonly StatsPrint _statsPrint;

        /// <summary>
        /// A buffer reused for every stats reading instead of a new dictionary each time.
        /// </summary>
        private readonly Dictionary<int, float> _statValues = new Dictionary<int, float>();
        /// <summary>
        /// The pointer of the world the drain readings belong to. It starts at 0, so the first
        /// world seen always resets them.
        /// </summary>
        private long _liveWorld;
        /// <summary>
        /// Set when SendCounts tallied on its tick and cleared once FoodDays uses it.
        /// </summary>
        private bool _isTallyFresh;
        // The facts last built, and the ones the page was last sent.
        private string? _facts;
        private string? _sentFacts;

        private bool _isPageReady;
        private bool _hasSentFacts;

        // The base's counts, shared by every reading that needs them.
        private readonly HomeTally _tally = new HomeTally();
        // The pending facts build, advanced a slice at a time while one is going.
        private SlicedJob? _factsJob;
        /// <summary>
        /// The timestamp at which _isSliceSpent starts reporting true. AdvanceFacts sets it before
        /// each slice.
        /// </summary>
        private long _sliceEndsAt;
        // The join of the item table with the language, kept across builds.
        private readonly TextCopies _textCopies = new TextCopies();
        // The held lists the live readings use, and the item table they were built against.
        private LiveLists? _lists;
        private IReadOnlyList<ItemRow>? _listsItems;

        private readonly HomeItems _home;

        private readonly Func<bool> _isSliceSpent;
        private readonly LiveReader _live;

        public InfoSession(
            Func<Features> features, TipKeys keys, WebPage page, GameTableReader tables,
            GameTextReader text, Action<string> log)
        {
            _features = features();
            _keys = keys;
            _page = page;
            _tables = tables;
            _text = text;
            _log = log;
            _live = new LiveReader(log);
            _home = new HomeItems(log);
            _statsPrint = new StatsPrint(LiveReader.HudStats);
            // A delegate built once, not once a slice.
            _isSliceSpent = () => Stopwatch.GetTimestamp() >= _sliceEndsAt;
        }

        /// <summary>
        /// Takes a feature set the player changed in the settings, so the change shows
        /// without restarting the game.
        /// </summary>
        public void UseFeatures(Features features)
        {
            _features = features;
            _factsSchedule.SettingsChanged();
            _factsJob = null;               // a half-built page under the old settings is not the new one
            // Forgetting what was sent makes the next reading go out under the new features even
            // if its version is unchanged.
            _wanted.Forget();
            _statsPrint.Forget();
            // When the page is not ready, the Ready handler sends the features instead.
            if (_isPageReady)
                _page.Features(features.ToJson());
        }

        public void Update()
        {
            // Seconds since the session started. All schedules compare against this clock.
            float now = (float)_clock.Elapsed.TotalSeconds;

            // KeepInstalled's result stops counts and live readings this frame, but keys and facts
            // still run.
            bool isFrameUsed = _page.KeepInstalled(now);
            TakePageCommands();
            // Until a Ready command arrives, nothing beyond keeping the page installed happens.
            if (!_isPageReady)
                return;

            SendKeys();
            // While a facts build is running, the counts and the live readings yield to it.
            isFrameUsed |= CheckFacts(now);
            SendFacts();
            // A facts check that did anything this frame also lands here, so a build slice is
            // never followed by counts or live work in the same frame.
            if (isFrameUsed)
                return;

            // SendCounts returns true whenever its turn came, even with no game loaded, so live
            // readings only run on frames where counts were not due.
            if (!SendCounts(now))
                SendLive(now);
        }

        private void TakePageCommands()
        {
            PageCommand? command;
            // All queued commands are handled in one frame.
            while (PageMessages.TryTake(out command))
            {
                switch (command)
                {
                    case PageCommand.Ready:
                        _log("page script ready");
                        // Every tracker is reset before the features go out, so the page gets a
                        // full resend of keys, facts, counts and readings.
                        PageReloaded();
                        _page.Features(_features.ToJson());
                        break;
                    case PageCommand.NoScript:
                        _isPageReady = false;   // the page lost its script: put it back
                        _page.Install();
                        break;
                    case PageCommand.Instance instance:
                        _page.Instance(instance.ItemId, _home.ConfigOfInstance(instance.ItemId));
                        break;
                    case PageCommand.Where where:
                        AnswerWhere(where.ConfigId);
                        break;
                    case PageCommand.Unknown unknown:
                        _log("page said: " + unknown.Text);
                        break;
                    default:
                        // The exception leaves the loop, and the ticker reports it. Commands still
                        // queued are taken on the next frame.
                        throw new InvalidOperationException("unhandled page command " + command);
                }
            }
        }

        private void PageReloaded()
        {
            _isPageReady = true;
            _hasSentFacts = false;
            _sentFacts = null;
            _counts.PageReloaded();
            _wanted.PageReloaded();
            _statsPrint.Forget();
            _factsSchedule.PageReloaded();
            _keySync.PageReloaded();
        }

        private void SendKeys()
        {
            HeldKeys keys = _keys.Read();
            // The keys are read every frame, but are sent only when KeySync judges them changed or
            // unsent.
            if (_keySync.ShouldSend(keys))
                _page.Keys(keys.ToJson());
        }

        private void AnswerWhere(int configId)
        {
            // Where-kept answers are given only while base counts are switched on. A request
            // otherwise gets no reply.
            if (!_features.BaseCounts)
                return;
            try
            {
                // This re-reads the home storage on every request rather than reusing the last
                // counts read.
                if (!_home.TryRead())
                    return;
                bool isChinese = _text.IsChinese();
                // The game's words for the bag and the places, rather than this mod's own copy.
                IReadOnlyList<KeptIn> rows = WhereKept.Rows(
                    _home, storageId => _home.StorageName(storageId, isChinese), configId);
                _page.Where(configId, WhereKept.ToJson(rows));
            }
            catch (Exception ex)
            {
                // Only the first failure is logged, and the flag stays set for the rest of the
                // session.
                if (!_hasReportedWhereFailure)
                    _log("could not list where an item is kept (reported once): " + ex.Message);
                _hasReportedWhereFailure = true;
            }
        }

        // Whether a failure to list where an item is kept has been reported already.
        private bool _hasReportedWhereFailure;

        /// <summary>
        /// Returns true when the facts work took this frame, which includes finding no world or an
        /// unchanged key. It returns false only when no build is running and the check is not yet
        /// due.
        /// </summary>
        private bool CheckFacts(float now)
        {
            // A running build takes priority over the schedule and gets another slice each frame
            // until it finishes.
            if (_factsJob != null)
            {
                AdvanceFacts();
                return true;
            }
            if (!_factsSchedule.IsDue(now))
                return false;
            // The check is recorded before the world is looked up, so a missing world waits a full
            // interval before the next try.
            _factsSchedule.Checked(now);

            BattleLogicWorld? world = GameSingleton.Existing<BattleLogicWorld>();
            if (world == null)
                return true;

            // The facts depend on the world, the language and whether the player is found.
            var key = new FactsKey(
                world.Pointer.ToInt64(), _text.LanguageKey(), world._AgentManager?.GetLeadingRole() != null);
            // An unchanged key or unloaded tables means no build, yet the frame still counts as
            // used.
            if (!_factsSchedule.NeedsBuild(key) || !_tables.IsLoaded())
                return true;

            // The key is recorded as being built before the job starts, so a later check with the
            // same key does not start a second build.
            _factsSchedule.Building(key);
            _factsJob = new SlicedJob(BuildFacts(key, _features, Stopwatch.StartNew()));
            // The first slice runs immediately instead of waiting for the next frame.
            AdvanceFacts();
            return true;
        }

        /// <summary>
        /// Carries the facts build forward for up to <see cref="SliceTicks"/>. A build
        /// that finishes or throws is dropped, and the exception goes up to the caller.
        /// </summary>
        private void AdvanceFacts()
        {
            SlicedJob job = _factsJob!;
            // The deadline is set before Advance, and _isSliceSpent compares against it at each
            // yield.
            _sliceEndsAt = Stopwatch.GetTimestamp() + SliceTicks;
            try
            {
                // The identity check clears the field only if it still holds this job, leaving any
                // job set in the meantime untouched.
                if (job.Advance(_isSliceSpent) && ReferenceEquals(_factsJob, job))
                    _factsJob = null;
            }
            catch (Exception)
            {
                if (ReferenceEquals(_factsJob, job))
                    _factsJob = null;
                // The job is dropped before rethrowing, so a failing build is not resumed on the
                // next frame.
                throw;
            }
        }

        /// <summary>
        /// An iterator: each yield is a point where Advance may stop because the slice is spent,
        /// and the next frame resumes from there.
        /// </summary>
        private IEnumerable<bool> BuildFacts(FactsKey key, Features features, Stopwatch timer)
        {
            GameTables? tables = null;
            // Table reading yields in its own steps and hands over the result through the
            // callback.
            foreach (bool step in _tables.Read(read => tables = read))
                yield return step;
            // Unreadable tables end the build with nothing produced, and _facts keeps its previous
            // value.
            if (tables == null)
                yield break;

            // The join of each item's text with its table row, cached while the world and
            // the language hold rather than walked on every build.
            TextSnapshot texts = _textCopies.For(key, tables);

            // Built runs from inside the steps once the facts are complete.
            foreach (bool step in FactsBuild.Steps(
                tables, texts, _text, features,
                FactsBuild.OnWorker,
                built => Built(key, tables, built, timer)))
                yield return step;
        }

        private void Built(FactsKey key, GameTables tables, BuiltFacts built, Stopwatch timer)
        {
            _facts = built.Json;
            // Facts that differ from what the page holds are sent again.
            if (built.Json != _sentFacts)
                _hasSentFacts = false;
            // The held lists, kept along with the item table they were built against.
            if (_lists == null || !ReferenceEquals(_listsItems, tables.Items))
            {
                _lists = built.Lists;
                _listsItems = tables.Items;
            }
            _log($"facts built from {tables.Items.Count} items ({built.Json.Length} characters, "
                + $"language {key.Language ?? "unknown"}, player {(key.HasPlayer ? "found" : "not yet")}) "
                + $"in {timer.ElapsedMilliseconds} ms");
        }

        private void SendFacts()
        {
            // Facts are sent at most once per build or page reload.
            if (_facts == null || _hasSentFacts)
                return;
            _page.Facts(_facts);
            _sentFacts = _facts;
            _hasSentFacts = true;
        }

        private void SendLive(float now)
        {
            // Live readings need the lists from at least one finished facts build.
            if (!_features.NeedsLive || _lists == null || !_wanted.IsDue(now))
                return;
            // The tick is recorded before the world check, so a missing world waits a full
            // interval.
            _wanted.Counted(now);

            BattleLogicWorld? world = GameSingleton.Existing<BattleLogicWorld>();
            if (world == null)
                return;

            // A new world starts a new drain reading rather than smoothing one
            // loaded save's numbers into another's.
            long worldId = world.Pointer.ToInt64();
            // Both the drain history and the live reader's state are cleared on a world change.
            // Otherwise rates would mix two saves.
            if (worldId != _liveWorld)
            {
                _liveWorld = worldId;
                _drain.Reset();
                _live.Reset();
            }

            if (_features.Wanted || _features.NeverTried)
                SendWanted(world, _lists);
            if (_features.NeedsDrain)
                SendStats(world, _lists);
        }

        private static readonly IReadOnlyCollection<int> NoItems = Array.Empty<int>();
        private static readonly IReadOnlyDictionary<int, int> NoNeeds = new SortedDictionary<int, int>();

        /// <summary>
        /// What the player is after and what still needs trying, each measured only
        /// when its feature is switched on.
        /// </summary>
        private void SendWanted(BattleLogicWorld world, LiveLists lists)
        {
            // A switched-off feature contributes an empty shared collection, so the JSON keeps the
            // same shape.
            IReadOnlyCollection<int> wanted = _features.Wanted ? _live.WishItems(world, lists.ItemIds) : NoItems;
            IReadOnlyDictionary<int, int> aidNeeds = _features.Wanted ? _live.AidNeeds(world, lists.ItemIds) : NoNeeds;
            IReadOnlyCollection<int> untried = _features.NeverTried ? _live.Untried(world, lists.FoodCodex) : NoItems;

            // When the page already holds a reading of this version, there is nothing to send.
            long version = _live.Version;
            // The readings are computed before this check, but are not serialised when the page
            // already holds this version.
            if (_wanted.Holds(version))
                return;

            string json = Wanted.ToJson(wanted, aidNeeds, untried);
            if (_wanted.ShouldSend(json, version))
                _page.Wanted(json);
        }

        /// <summary>
        /// How fast the player's stats drain, with the food forecast when it is switched on.
        /// </summary>
        private void SendStats(BattleLogicWorld world, LiveLists lists)
        {
            // Stats returns the game clock in whole game seconds, the stamp the drain readings take,
            // or null when there is no reading, in which case nothing is added or sent.
            if (_live.Stats(world, _statValues) is not int gameSeconds)
                return;

            _drain.Add(gameSeconds, _statValues);
            float? foodDays = _features.FoodForecast ? FoodDays(lists) : null;
            // The page gets stats only when StatsPrint reports that the printed result changed.
            if (_statsPrint.Update(_drain, _features.StatRates, foodDays))
                _page.Stats(_statsPrint.Json());
        }

        /// <summary>
        /// How many days of eating the base's food would put off going hungry, at the
        /// current drain.
        /// </summary>
        private float? FoodDays(LiveLists lists)
        {
            // The counts may have just been tallied on this tick; only count again when not.
            bool countedHere = _isTallyFresh;
            // The flag is consumed here, so only the first forecast after a counts tick reuses
            // that tally. Later ones count again.
            _isTallyFresh = false;
            if (!countedHere)
            {
                // No loaded storage means no forecast, sent as null.
                if (!_home.TryRead())
                    return null;
                _tally.Count(_home);
            }
            return FoodForecast.Days(FoodForecast.Satiety(_tally.Counts, lists.Satiety), _drain.PerHour(Satiety));
        }

        /// <summary>
        /// Sends the named counts, from the game's items the player holds across their
        /// bag, the workbench drawer and whatever storage furniture is loaded.
        /// </summary>
        private bool SendCounts(float now)
        {
            // Returning false when counts are off or not due is what lets SendLive run this frame.
            if (!_features.BaseCounts || !_counts.IsDue(now))
                return false;
            _counts.Counted(now);
            // This is cleared before reading, so a failed read cannot leave an older tally marked
            // as fresh.
            _isTallyFresh = false;

            if (!_home.TryRead())
                return true;    // no loaded game yet, nothing to count
            _tally.Count(_home);
            _isTallyFresh = true;

            // An unchanged tally version means the page already has these counts, and no JSON is
            // built.
            if (_counts.Holds(_tally.Version))
                return true;
            string json = PageFacts.Counts(_tally.Counts);
            if (_counts.ShouldSend(json, _tally.Version))
                _page.Counts(json);
            return true;
        }
    }
}
