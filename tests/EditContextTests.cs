/*
 * Checks the edit buffer of EditContext, its asynchronous commit and revert, and the change event
 * of EditContextManager. Each test gets a fresh EditContext bound to a new DeviceUiHostViewModel,
 * and the constructor counts Changed events in _ChangedCount. Edits go through the string indexer,
 * and BeginCommit and BeginRevert follow the Begin/End pattern with a callback and a state object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using uFdiDtm.DeviceUI.Model;
using uFdiDtm.DeviceUI.ViewModel;
using Xunit;

namespace Tests
{
    public class EditContextTests
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test starts with an unedited context and
        /// a zero count.
        /// </summary>
        private readonly EditContext _Context = new EditContext(new DeviceUiHostViewModel());
        private int _ChangedCount;

        public EditContextTests()
        {
            _Context.Changed += () => _ChangedCount++;
        }

        [Fact]
        public void EditSetsHasChangesAndRaisesChanged()
        {
            Assert.False(_Context.HasChanges);
            Assert.Null(_Context["Unit"]);

            _Context["Unit"] = "bar";

            Assert.True(_Context.HasChanges);
            // A single edit raises Changed exactly once.
            Assert.Equal(1, _ChangedCount);
            Assert.Equal("bar", _Context["Unit"]);
        }

        [Fact]
        public void CommitKeepsTheEditsAndRevertRestoresTheCommittedValues()
        {
            _Context["Unit"] = "bar";
            var calledBack = new ManualResetEventSlim();
            object state = new object();
            IAsyncResult result = _Context.BeginCommit(r => calledBack.Set(), state);
            // The callback runs once the commit is done; waiting up to 5 s for it before EndCommit
            // checks that the callback really fires.
            Assert.True(calledBack.Wait(5000));
            _Context.EndCommit(result);

            Assert.Same(state, result.AsyncState);
            Assert.False(_Context.HasChanges);
            Assert.Equal("bar", _Context["Unit"]);
            // Two events so far: one for the edit and one for the commit.
            Assert.Equal(2, _ChangedCount);

            _Context["Unit"] = "psi";
            _Context.EndRevert(_Context.BeginRevert(null, null));

            Assert.False(_Context.HasChanges);
            Assert.Equal("bar", _Context["Unit"]);
            // The count goes from 2 to 4, one for the new edit and one for the revert, which
            // restores the committed "bar".
            Assert.Equal(4, _ChangedCount);
        }

        [Fact]
        public void EndRethrowsAFailureOfTheWork()
        {
            // A handler that throws makes the revert's work fail, and EndRevert is expected to
            // rethrow that exception to the caller.
            _Context.Changed += () => { throw new InvalidOperationException("handler failed"); };

            Assert.Throws<InvalidOperationException>(() => _Context.EndRevert(_Context.BeginRevert(null, null)));
        }

        [Fact]
        public void ManagerRaisesOldAndNewContext()
        {
            var manager = new EditContextManager();
            var second = new EditContext(new DeviceUiHostViewModel());
            var raised = new List<EditContext[]>();
            manager.ActiveEditContextChanged += (oldContext, newContext) => raised.Add(new[] { oldContext, newContext });

            manager.ActiveEditContext = _Context;
            manager.ActiveEditContext = second;
            manager.ActiveEditContext = null;

            // Each assignment raises the event with the previous and the new context, including
            // the first one (from null) and the last one (to null).
            Assert.Equal(new[] { new[] { null, _Context }, new[] { _Context, second }, new[] { second, null } }, raised);
            Assert.Null(manager.ActiveEditContext);
        }
    }
}
