/*
 * Checks StarParameterService, which keeps starred parameter names under the key
 * "StarredParameters" of the registered IRegistryService, here backed by an in-memory registry. It
 * also checks how DateUtils splits and formats dates.
 */
using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components.Services;
using Xunit;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.Commissioning
{
    [Collection("IoC")]
    public class StarParameterServiceAndDateUtilsTests
    {
        /// <summary>The settings store the app registers, kept in memory.</summary>
        private class MemoryRegistry : IRegistryService
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public bool TryGetValue<T>(string key, out T value, T defaultValue = default)
            {
                // A key is found only when its stored value is of type T; any other value gives
                // defaultValue and false.
                bool found = Values.TryGetValue(key, out object stored) && stored is T;
                value = found ? (T)stored : defaultValue;
                return found;
            }

            public bool TrySetValue<T>(string key, T value)
            {
                Values[key] = value;
                return true;
            }

            public IEnumerable<string> GetKeys() => Values.Keys;

            public bool Remove(string key) => Values.Remove(key);

            public void RemoveMultiple(IEnumerable<string> keys)
            {
                foreach (string key in keys)
                    Values.Remove(key);
            }
        }

        [Fact]
        public void StarredParametersAreKeptBase64EncodedAndJoinedByBars()
        {
            Container.Reset();
            // Registered as a singleton, so the instance resolved here is the one the service
            // writes to, and its Values can be read directly.
            Container.Register<IRegistryService, MemoryRegistry>(true);
            var registry = (MemoryRegistry)Container.Resolve<IRegistryService>();

            StarParameterService.AddStarredParameters("A|B", "Temp", "A|B");
            // Three names were added, but the stored value has only two bar-joined pieces: the
            // repeated name is kept once.
            Assert.Equal("QXxC|VGVtcA==", registry.Values["StarredParameters"]);
            Assert.True(StarParameterService.IsParameterStarred("A|B"));

            // Removing a name that was never starred does not fail, and the other removal still
            // happens.
            StarParameterService.RemoveStarredParameters("A|B", "Missing");
            Assert.Equal("VGVtcA==", registry.Values["StarredParameters"]);
            Assert.False(StarParameterService.IsParameterStarred("A|B"));

            StarParameterService.ClearStarredParameters();
            // Clearing leaves the key in place, holding an empty string.
            Assert.Equal(string.Empty, registry.Values["StarredParameters"]);
            Container.Reset();
        }

        [Fact]
        public void DatesSplitAtTheFirstSpaceAndBadFormatsGiveNothing()
        {
            // Only the first space becomes a line break; the space before AM stays.
            Assert.Equal("18/12/2026" + Environment.NewLine + "10:00 AM", DateUtils.LineBreak("18/12/2026 10:00 AM"));
            Assert.Equal("18/12/2026", DateUtils.LineBreak("18/12/2026"));
            Assert.Equal("2026-12-18", DateUtils.FormatDate("yyyy-MM-dd", new DateTime(2026, 12, 18), isStandard: false));
            // A lone "%" is a format .NET rejects, and FormatDate gives an empty string for it.
            Assert.Equal(string.Empty, DateUtils.FormatDate("%", new DateTime(2026, 12, 18), isStandard: false));
        }
    }
}
