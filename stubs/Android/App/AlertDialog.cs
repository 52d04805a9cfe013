// Stand-in of Android.App.AlertDialog for the Android host stand-in: a dialog is recorded, not drawn.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class AlertDialog : Java.Lang.Object, IDialogInterface
    {
        public string Title { get; internal set; }
        public bool Cancelable { get; internal set; } = true;
        public string[] Items { get; internal set; }
        public int CheckedItem { get; internal set; } = -1;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }

            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Items = items;
                dialog.CheckedItem = checkedItem;
                dialog.ItemHandler = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons[(int)DialogButtonType.Positive] = (text, handler);
                return this;
            }

            public AlertDialog Show() => dialog;
        }
    }

    public enum DialogButtonType { Negative = -2, Neutral = -3, Positive = -1 }
}
