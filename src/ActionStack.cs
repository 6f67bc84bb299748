/*
 * Keeps one shared last-in-first-out stack of parameterless callbacks, created on first access to
 * Instance, that callers push onto and later run one at a time or all at once, newest first.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class ActionStack {

    private static ActionStack _instance;

    Stack<Action> _stack;

    public static ActionStack Instance {
        get {
            if (_instance == null) {
                _instance = new ActionStack();
                _instance._stack = new Stack<Action>();
            }

            return _instance;
        }

    }

    public void Push(Action func) {
        _stack.Push(func);
    }

    public int length {
        get {
            return _stack.Count;
        }
    }

    public void ExecSingle() {
        if(_stack.Count > 0) {
            // Popping before invoking means a callback that pushes another one lets ExecAll run
            // that new one next.
            Action func = _stack.Pop();
            func();
        }
    }

    public void ExecAll() {
        while(_stack.Count > 0) {
            ExecSingle();
        }
    }

    public Action Pop() {
        return (_stack.Count > 0 ? _stack.Pop() : null);
    }

    public void flush() {
        _stack.Clear();
    }

}
