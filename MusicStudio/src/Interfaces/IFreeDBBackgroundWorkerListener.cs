/*
 * Callbacks the worker uses to pass on retriever log lines, choose one of several matching discs,
 * and report completion with an error or null.
 */
using System;
using System.Collections.Generic;
using FreeDB.Interop;
using static Peru.Log;
using MusicStudio.Classes;

namespace MusicStudio.Interfaces
{
    public interface IFreeDBBackgroundWorkerListener
    {
        void OnFreeDBLogEntry(LogLevel nLogLevel, string sComponent, string sText);

        FreeDBDiscDesc OnFreeDBFoundSeveralDiscs(List<FreeDBDiscDesc> foundDiscs);

        void OnFreeDBFinished(Exception error);
    }
}
