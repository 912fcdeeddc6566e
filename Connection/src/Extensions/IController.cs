/*
 * Defines what a settings controller exposes: a load status, the last error, loading in the
 * background or directly, saving by profile index, a status-change event, and its setting
 * definitions.
 */
using System;
using System.Collections.Generic;
using Connection.Controls.Extensions;
using Connection.Structures;

namespace Connection.Extensions
{
    public enum eLoadStatus
    {
        NotLoaded,
        Loaded,
        Loading,
        ProblemLoading,
        /// <summary>
        /// Idle equals NotLoaded; Success and FINISHED both equal Loaded.
        /// </summary>
        Idle = NotLoaded,
        Success = Loaded,
        FINISHED = Loaded,
        WORKING = Loading
    }

    public interface IController
    {
        eLoadStatus LoadState { get; set; }

        Exception Error { get; }

        void LoadAsync(int profileIdx);

        bool Load(int profileIdx);

        bool Save(int profileIdx);

        event EventHandler<LoadEventArgs> LoadStatusChangedEvent;

        List<SettingsDeffinition> GetDefinitions();

    }

}
