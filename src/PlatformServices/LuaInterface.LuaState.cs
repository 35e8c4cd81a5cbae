using System;
using System.Collections.Generic;
using SkiaSharp;
using CoreGraphics;
using VectorEditor.Core.Scripting.UI;
using VectorEditor.Core.Service;
using NLua;
using NLua.Exceptions;
#if __MACOS__
using AppKit;
#else
using UIKit;
#endif

namespace VectorEditor.Mac.PlatformServices
{
    public partial class LuaInterface : AbstractLuaInterface
    {

        public LuaInterface() : base()
        {
            Setup();
        }

        public override void Close()
        {
            if (luaState != null)
            {
                luaState.Close();
                luaState = null;
            }
        }

        public override void Reset()
        {
            if (luaState != null) luaState.Close();
            luaState = new Lua();
            Setup();
        }

        public override void ExecuteString(string lua)
        {
            luaState.DoString(lua, "chunk");
        }

        public override object ExecuteFunction(string name, bool throwOnUndefined)
        {
            LuaFunction func = luaState.GetFunction(name);

            if (func == null && throwOnUndefined)
            {
                throw new LuaScriptException(string.Format("Unknown function {0}", name), "ExecuteFunction");
            }

            object[] returnValues = func?.Call();
            if (returnValues != null && returnValues.Length > 0)
            {
                return returnValues[0];
            }
            return null;
        }

        public override object ExecuteFunction(string name, bool throwOnUndefined, params object[] args)
        {
            LuaFunction func = luaState.GetFunction(name);

            if (func == null && throwOnUndefined)
            {
                throw new LuaScriptException(string.Format("Unknown function {0}", name), "ExecuteFunction");
            }

            object[] returnValues = func?.Call(args);
            if (returnValues != null && returnValues.Length > 0)
            {
                return returnValues[0];
            }
            return null;
        }

        protected override void PopulateListFromTableValue(string tableName, string key, List<string> result)
        {
            try
            {
                LuaTable tbl = (LuaTable)luaState[tableName];
                object value = tbl[key];
                if (value is string)
                {
                    result.Add(value as string);
                }
                else if (value is LuaTable)
                {
                    foreach (object item in ((LuaTable)tbl[key]).Values)
                    {
                        string strItem = item as string;
                        if (strItem != null)
                        {
                            result.Add(strItem);
                        }
                    }
                }
            }
            catch {}
        }

        public override LuaExecutable LoadStringForExecution(string lua)
        {
            object obj = luaState.LoadString(lua, "");
            return new LuaExecutable(obj);
        }

        public override void ExecuteLuaExecutable(LuaExecutable exe)
        {
            LuaFunction func = (LuaFunction)exe.LuaObj;
            func.Call();
        }

        protected override string GetTableValueOrDefault(string tableName, string key, string defaultValue)
        {
            try
            {
                LuaTable tbl = (LuaTable)luaState[tableName];
                return (string)tbl[key] ?? defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        protected override void AddGlobal(string name, object value)
        {
            luaState[name] = value;
        }

    }
}
