using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// A database connection with its own worker thread. Pushed commands run on the worker one at
    /// a time in the order they were pushed. Finished items that have a callback go to
    /// DbAccessPool's finished queue; the worker never runs a callback itself.
    /// </summary>
    public class DbAccessChannel
    {
        private string _name;
        private HTDBBaseFunc _dbComponent;
        private Queue<CommandItemInfo> _commands = new Queue<CommandItemInfo>();
        private bool _stopping = false;
        private Thread _worker;

        /// <summary>
        /// A failed connect is logged and leaves IsAvailable false; the worker still starts, so
        /// items pushed later fail with the helper's error and their callbacks are told.
        /// </summary>
        public DbAccessChannel(string name, HTDBBaseFunc.ConnectionTypeEnum type, string server, string port,
                               string database, string user, string password)
        {
            _name = name;
            _dbComponent = new HTDBBaseFunc();
            _dbComponent.ProcessErrorMode = HTDBBaseFunc.ProcessErrorModeEnum.None;
            if (!_dbComponent.ConnectDatabase(type, server, port, database, user, password))
                SvLogger.Error("DbAccessChannel {0} Connect Fail : DbServerType={1}, DbServerName={2}, DbServerPort={3}, DbDatabaseName={4}, DbUserName={5}, ErrMsg={6}.", name, type, server, port, database, user, _dbComponent.GetLastError());
            else
                SvLogger.Info("DbAccessChannel {0} Connect Succ : DbServerType={1}, DbServerName={2}, DbServerPort={3}, DbDatabaseName={4}, DbUserName={5}.", name, type, server, port, database, user);

            _worker = new Thread(Run);
            _worker.Name = name;
            _worker.IsBackground = true;
            _worker.Start();
        }

        public HTDBBaseFunc DbComponent
        {
            get { return _dbComponent; }
        }

        public bool IsAvailable
        {
            get { return _dbComponent.DataBaseConnected; }
        }

        public CommandItemInfo Push(DbAccessItem item)
        {
            List<DbAccessItem> items = new List<DbAccessItem>();
            items.Add(item);
            CommandItemInfo command = new CommandItemInfo(items);
            Enqueue(command);
            return command;
        }

        /// <summary>
        /// The items run in list order, each reporting to its own callback. A failing item does
        /// not stop or undo the others.
        /// </summary>
        public CommandItemInfo Push(ArrayList items)
        {
            List<DbAccessItem> list = new List<DbAccessItem>(items.Count);
            foreach (DbAccessItem item in items)
                list.Add(item);
            CommandItemInfo command = new CommandItemInfo(list);
            Enqueue(command);
            return command;
        }

        public void Push(FengShenServer.Game.Action action)
        {
            Enqueue(new CommandItemInfo(action));
        }

        /// <summary>
        /// Waits until every command already queued has run, then ends the worker and closes the
        /// connection. Commands pushed after this are dropped.
        /// </summary>
        public void Stop()
        {
            lock (_commands)
            {
                _stopping = true;
                Monitor.PulseAll(_commands);
            }
            _worker.Join();
            if (_dbComponent.DataBaseConnected)
                _dbComponent.DisConnectDatabase();
        }

        private void Enqueue(CommandItemInfo command)
        {
            lock (_commands)
            {
                if (_stopping)
                {
                    SvLogger.Error("DbAccessChannel {0} is stopped, command dropped.", _name);
                    return;
                }
                _commands.Enqueue(command);
                Monitor.Pulse(_commands);
            }
        }

        private void Run()
        {
            while (true)
            {
                CommandItemInfo command;
                lock (_commands)
                {
                    while (_commands.Count == 0 && !_stopping)
                        Monitor.Wait(_commands);
                    if (_commands.Count == 0)
                        return;
                    command = _commands.Dequeue();
                }

                if (command.Action != null)
                {
                    try
                    {
                        command.Action();
                    }
                    catch (Exception e)
                    {
                        SvLogger.Fatal(e, "DbAccessChannel {0} Action Exception", _name);
                    }
                    continue;
                }

                foreach (DbAccessItem item in command.Items)
                {
                    try
                    {
                        item.Execute(_dbComponent);
                    }
                    catch (Exception e)
                    {
                        SvLogger.Fatal(e, "DbAccessChannel {0} Execute Exception : {1}", _name, item.Command);
                        item.Result = new ErrInfo(-9999, e.Message);
                    }
                    if (item.Result.ErrCode != 0)
                        SvLogger.Error("DbAccessChannel {0} Fail : Command = {1}, FuncID = {2}, ErrCode = {3}, ErrMsg = {4}.", _name, item.Command, item.ID, item.Result.ErrCode, item.Result.ErrMsg);
                    if (item.OnFinish != null)
                        DbAccessPool.AddFinishedItem(item);
                }
            }
        }
    }
}
