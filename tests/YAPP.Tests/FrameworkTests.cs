/*
 * Tests framework pieces through their public behavior. EventAggregator is checked for delivery,
 * for unsubscribing during a publish and for clearing with exceptions. The recent-file list is
 * checked for ordering, case-sensitive path equality, sorting and an XML round trip. Abort is
 * tried on a worker whose work has ended, and FilterLoaderManager is run without an effects
 * folder. xUnit creates a new test-class instance for each test, so the aggregator and log fields
 * start empty every time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Xunit;
using YAPP;
using YAPP.Framework;

namespace YAPP.Tests
{
    public class EventAggregatorTests
    {
        private readonly EventAggregator _aggregator = new EventAggregator();
        /// <summary>
        /// Handlers append to this list as they run, so its order shows both which handlers ran and
        /// in what sequence.
        /// </summary>
        private readonly List<string> _log = new List<string>();

        /// <summary>
        /// Puts one handler on each of two message types, so a test can show that a publish reaches
        /// one type and not the other.
        /// </summary>
        private void SubscribeBoth()
        {
            _aggregator.Subscribe<FileOpenMessage>(m => _log.Add("open"));
            _aggregator.Subscribe<DoFileOpenMessage>(m => _log.Add("doOpen"));
        }

        [Fact]
        public void PublishReachesEverySubscriberOfThatTypeOnly()
        {
            SubscribeBoth();
            _aggregator.Subscribe<FileOpenMessage>(m => _log.Add("open2"));

            _aggregator.Publish(new FileOpenMessage());

            // Only the two FileOpenMessage handlers run, in subscription order; the
            // DoFileOpenMessage handler does not.
            Assert.Equal(new[] { "open", "open2" }, _log);
        }

        [Fact]
        public void PublishWithoutSubscribersDoesNothingButNullThrows()
        {
            _aggregator.Publish(new FileOpenMessage());
            // A publish with no listeners is a silent no-op, while a null message must throw
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => _aggregator.Publish<FileOpenMessage>(null));
        }

        [Fact]
        public void UnSubscribeStopsOnlyThatSubscription()
        {
            var sub = _aggregator.Subscribe<FileOpenMessage>(m => _log.Add("gone"));
            _aggregator.Subscribe<FileOpenMessage>(m => _log.Add("kept"));

            // Removal goes by the subscription that Subscribe returned, so the other handler for
            // the same message type stays.
            _aggregator.UnSubscribe(sub);
            _aggregator.Publish(new FileOpenMessage());

            Assert.Equal(new[] { "kept" }, _log);
        }

        [Fact]
        public void HandlerMayUnsubscribeItselfWhilePublishing()
        {
            // The pattern the history and layer windows use when they are hidden.
            ISubscription<FileOpenMessage> sub = null;
            // sub is assigned before any publish, so the closure holds the subscription by the
            // time the handler runs. In the first publish, removing itself must not keep other
            // from running; the second publish reaches only other.
            sub = _aggregator.Subscribe<FileOpenMessage>(m => { _log.Add("once"); _aggregator.UnSubscribe(sub); });
            _aggregator.Subscribe<FileOpenMessage>(m => _log.Add("other"));

            _aggregator.Publish(new FileOpenMessage());
            _aggregator.Publish(new FileOpenMessage());

            Assert.Equal(new[] { "once", "other", "other" }, _log);
        }

        [Fact]
        public void ClearAllSubscriptionsKeepsOnlyTheExceptedTypes()
        {
            SubscribeBoth();
            // Listed types keep their handlers: the FileOpenMessage handler goes, and the
            // DoFileOpenMessage handler still logs.
            _aggregator.ClearAllSubscriptions(new[] { typeof(DoFileOpenMessage) });
            _aggregator.Publish(new FileOpenMessage());
            _aggregator.Publish(new DoFileOpenMessage());
            Assert.Equal(new[] { "doOpen" }, _log);

            // With no argument every subscription is dropped, so this publish adds nothing and the
            // log keeps its one entry.
            _aggregator.ClearAllSubscriptions();
            _aggregator.Publish(new DoFileOpenMessage());
            Assert.Single(_log);
        }
    }

    public class RecentFileInfosTests
    {
        private static RecentFileInfos Mru(params string[] paths)
        {
            var mru = new RecentFileInfos();
            // Insert puts a new path first, so inserting in reverse leaves the list in argument
            // order: Mru("a", "b") gives a, b.
            foreach (var p in paths.Reverse())
            {
                mru.Insert(p);
            }
            return mru;
        }

        private static string[] Paths(RecentFileInfos mru)
        {
            return mru.Select(r => r.FilePath).ToArray();
        }

        [Fact]
        public void InsertPutsANewPathFirstAndOnlyRefreshesAKnownOne()
        {
            // The list starts as b, c; c gets an old LastUsed so that a refresh can be seen.
            var mru = Mru("b", "c");
            var old = new DateTime(2000, 1, 1);
            mru[1].LastUsed = old;

            mru.Insert("a");
            // c is already in the list, so it keeps third place (a, b, c) and only its LastUsed
            // moves past the old value.
            mru.Insert("c");

            Assert.Equal(new[] { "a", "b", "c" }, Paths(mru));
            Assert.True(mru[2].LastUsed > old);
        }

        [Fact]
        public void RemoveThenInsertMovesAPathToTheFront()
        {
            // The idiom LayersCanvas.UpdateMRU uses.
            var mru = Mru("a", "b", "c");

            // Insert alone only refreshes a known path, so a path is first removed to bring it to
            // the front: a, b, c becomes c, a, b.
            mru.Remove("c");
            mru.Insert("c");

            Assert.Equal(new[] { "c", "a", "b" }, Paths(mru));
        }

        [Fact]
        public void PathLookupIsExactAndCaseSensitive()
        {
            var mru = Mru(@"C:\a.png");

            Assert.True(mru.Contains(@"C:\a.png"));
            // Paths that differ only in case count as different: Contains is false and Remove
            // leaves the one entry in place.
            Assert.False(mru.Contains(@"c:\A.PNG"));
            mru.Remove(@"c:\A.PNG");
            Assert.Single(mru);
        }

        [Fact]
        public void SortPutsNewestFirstAndTiesInPathOrder()
        {
            var t = new DateTime(2020, 5, 1);
            var mru = new RecentFileInfos
            {
                new RecentFileInfos.RecentFileInfo("old", t.AddDays(-1)),
                new RecentFileInfos.RecentFileInfo("y", t),
                new RecentFileInfos.RecentFileInfo("x", t),
                new RecentFileInfos.RecentFileInfo("new", t.AddDays(1)),
            };

            // Newest LastUsed comes first; x and y share a time and come out x before y.
            mru.Sort();

            Assert.Equal(new[] { "new", "x", "y", "old" }, Paths(mru));
        }

        [Fact]
        public void EntriesAreEqualByPathWhateverTheirTime()
        {
            // GridPaintControl prunes missing files with List.Remove, which relies on this.
            var mru = Mru("a", "b");

            // An entry with the same path but the minimum time still removes a, so equality
            // compares paths only.
            mru.Remove(new RecentFileInfos.RecentFileInfo("a", DateTime.MinValue));

            Assert.Equal(new[] { "b" }, Paths(mru));
        }

        [Fact]
        public void RoundTripsThroughXmlSerializerAsTheSettingsStoreIt()
        {
            var mru = Mru("a", "b");
            var serializer = new XmlSerializer(typeof(RecentFileInfos));
            var text = new StringWriter();

            // The list must survive XmlSerializer in both directions with its paths in order and
            // the first entry's LastUsed unchanged.
            serializer.Serialize(text, mru);
            var back = (RecentFileInfos)serializer.Deserialize(new StringReader(text.ToString()));

            Assert.Equal(Paths(mru), Paths(back));
            Assert.Equal(mru[0].LastUsed, back[0].LastUsed);
        }
    }

    public class AbortableBackgroundWorkerTests
    {
        private class Worker : AbortableBackgroundWorker
        {
            /// <summary>
            /// Calls the protected OnDoWork directly, so the work runs on whichever thread calls
            /// Run.
            /// </summary>
            public void Run() => OnDoWork(new System.ComponentModel.DoWorkEventArgs(null));
        }

        [Fact]
        public void AbortAfterTheWorkEndedLeavesItsThreadAlone()
        {
            // Cancelling a filter aborts the running request, which may have finished already and
            // left its thread to other work.
            var bw = new Worker();
            var ran = new ManualResetEventSlim();
            var go = new ManualResetEventSlim();
            bool otherWorkDone = false;
            // The thread finishes the work, signals ran, then waits on go before setting
            // otherWorkDone, so the same thread still has work left after the worker's work is
            // over.
            var thread = new Thread(() => { bw.Run(); ran.Set(); go.Wait(); otherWorkDone = true; });
            thread.Start();
            Assert.True(ran.Wait(5000));

            // Abort comes only after ran is set, when the work has already ended. If Abort still
            // hit the thread, otherWorkDone would stay false or Join would time out. The
            // five-second limits make such a failure end the test instead of hanging it.
            bw.Abort();
            go.Set();

            Assert.True(thread.Join(5000));
            Assert.True(otherWorkDone);
        }
    }

    public class FilterLoaderManagerTests
    {
        [Fact]
        public void AMissingPaintNetFolderLoadsNoEffects()
        {
            // The default folder is a Windows path, so it does not exist here.
            Assert.False(Directory.Exists(YAPP.Properties.Settings.Default.SharpPainterPath));

            // The precondition is asserted first, so on a machine where the folder exists the test
            // fails there instead of loading real effects. With the folder missing, LoadPDN must
            // return an empty collection instead of throwing.
            Assert.Empty(new YAPP.TransformObjects.FilterConfigs.FilterLoaderManager().LoadPDN());
        }
    }
}
