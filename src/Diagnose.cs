/*
 * PStep holds a picture key and text; With and Warn set an action or a note and return the same
 * step, so calls chain. Problem keeps a title, short text and an ordered list of steps.
 */
using System;
using System.Collections.Generic;

namespace TellaLio
{
    public class PStep
    {
        public string Pic, Text;
        public string ActLabel, Note;
        public Action Act;
        public PStep(string pic, string text) { Pic = pic; Text = text; }
        public PStep With(string label, Action act) { ActLabel = label; Act = act; return this; }
        public PStep Warn(string note) { Note = note; return this; }
    }

    public class Problem
    {
        public string Title, Short;
        public List<PStep> Steps = new List<PStep>();
    }
}
