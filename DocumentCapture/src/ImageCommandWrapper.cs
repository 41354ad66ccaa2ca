/*
 * Two image command shapes: one is handed an insert-page callback taking an int, string, bool and
 * dictionary; the other takes nothing.
 */
using System;
using System.Collections.Generic;
using DocumentCapture.V3.ViewModel;
namespace DocumentCapture
{
    public interface IImageCommand
    {
        void DoCommand(Action<int, string, bool, Dictionary<string, object>> InsertPage);
    }
    public interface IAsyncImageCommand
    {
        void DoCommand();
    }
}
