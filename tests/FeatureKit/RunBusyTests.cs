/*
 * Checks that RunBusy.Run and RunAsync call the busy callback with true before the work and with
 * false after it, whether the work returns or throws. They return true on success and false on a
 * failure, and hand the exception to onError. Recording the busy calls in a list lets each test
 * compare the exact sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalnoro.FeatureKit.Ui;
using Xunit;

namespace Tests.FeatureKit
{
    public class RunBusyTests
    {
        [Fact]
        public void Busy_is_always_cleared_and_a_failure_goes_to_onError()
        {
            var busy = new List<bool>();
            var errors = new List<Exception>();
            Assert.True(RunBusy.Run(busy.Add, () => { }, errors.Add));
            Assert.Equal(new[] { true, false }, busy);
            Assert.Empty(errors);

            busy.Clear();
            var boom = new InvalidOperationException("boom");
            // The same exception object reaches onError, not a wrapper around it.
            Assert.False(RunBusy.Run(busy.Add, () => throw boom, errors.Add));
            Assert.Equal(new[] { true, false }, busy);
            Assert.Same(boom, Assert.Single(errors));

            // An onError that throws still lets busy(false) through.
            busy.Clear();
            // Here onError's own exception leaves Run, yet the recorded sequence still ends with
            // false.
            Assert.Throws<ArgumentException>(() =>
                RunBusy.Run(busy.Add, () => throw boom, ex => throw new ArgumentException("log failed")));
            Assert.Equal(new[] { true, false }, busy);
        }

        [Fact]
        public async Task Async_work_reports_its_outcome_the_same_way()
        {
            var busy = new List<bool>();
            var errors = new List<Exception>();
            Assert.True(await RunBusy.RunAsync(busy.Add, () => Task.Delay(1), errors.Add));
            Assert.Equal(new[] { true, false }, busy);

            busy.Clear();
            Assert.False(await RunBusy.RunAsync(busy.Add,
                async () => { await Task.Delay(1); throw new TimeoutException(); }, errors.Add));
            Assert.Equal(new[] { true, false }, busy);
            Assert.IsType<TimeoutException>(Assert.Single(errors));
        }
    }
}
