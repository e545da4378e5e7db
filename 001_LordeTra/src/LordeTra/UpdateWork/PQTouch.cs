/*
 * A touch point with its phase, wrapped in EventArgs so it can be raised as a standard .NET event.
 */
using System;
using UnityEngine;

namespace LordeTra.UpdateWork
{
    public enum PQTouchState
    {
        Begin,
        Updated,
        End,
    }

    // 一个手指触摸点：TouchScript 的指针 id、屏幕位置和阶段
    public struct PQTouch
    {
        public int id;
        public Vector2 position;
        public PQTouchState Inter_Phase;
    }

    public class PQTouchEventArgs : EventArgs
    {
        /// <summary>
        /// PQTouch is a struct, so each event argument holds its own copy.
        /// </summary>
        public PQTouch touch;

        public PQTouchEventArgs(PQTouch touch)
        {
            this.touch = touch;
        }
    }
}
