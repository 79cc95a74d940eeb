/*
 * Pairs a state name with a predicate over two doubles that decides whether that state applies.
 */
using System;

namespace CorpStore.Common
{
    public class WindowState
    {
        public string State { get; set; }
        public Func<double, double, bool> MatchCriterium { get; set; }
    }
}
