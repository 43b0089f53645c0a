/*
 * Base class that gives subclasses an async SQLite connection opened on a given file path.
 */
using Mono_ios_Melsazo.SRC.Models;
using SQLite;

namespace Mono_ios_Melsazo.SRC.Abstract
{
    public abstract class DemoDatabase : SQLiteAsyncConnection
    {
        protected DemoDatabase(string path) : base(path, true)
        {
        }
    }
}
