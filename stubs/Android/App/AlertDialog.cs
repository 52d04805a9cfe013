// Stand-in of Android.App.Dialog and AlertDialog (and the Android.Content dialog interfaces) for the
// Android host stand-in: a dialog is recorded with Host.Show, not drawn. A run reads what it shows
// (Title, Message, View, Items, Buttons) and acts as a user would: PressButton, PickItem, CheckItem,
// Cancel. Android.Support.V7.App.AlertDialog shares this implementation.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Content
{
    public enum DialogButtonType { Negative = -2, Neutral = -3, Positive = -1 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface IDialogInterface
    {
        void Cancel();
    }

    public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }

    public interface IDialogInterfaceOnMultiChoiceClickListener { void OnClick(IDialogInterface dialog, int which, bool isChecked); }

    public interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }
}

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        readonly Dictionary<DialogButtonType, (string Text, Action<IDialogInterface, int> Handler)> buttons = new Dictionary<DialogButtonType, (string, Action<IDialogInterface, int>)>();
        Action<IDialogInterface, int> itemHandler;
        IDialogInterfaceOnMultiChoiceClickListener multiChoiceListener;
        IDialogInterfaceOnCancelListener cancelListener;
        bool singleChoice;

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public bool IsShowing { get; private set; }

        // What the dialog shows, for a run to read.
        public string Title { get; private set; }
        public string Message { get; private set; }
        public View View { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public string[] Items { get; private set; }
        /// <summary>The checked item of a single-choice list (-1 for none).</summary>
        public int CheckedItem { get; private set; } = -1;
        /// <summary>The checked state of each item of a multi-choice list.</summary>
        public bool[] CheckedItems { get; private set; }
        /// <summary>The text of each button the dialog has.</summary>
        public IReadOnlyDictionary<DialogButtonType, string> Buttons
        {
            get
            {
                var texts = new Dictionary<DialogButtonType, string>();
                foreach (var button in buttons)
                    texts[button.Key] = button.Value.Text;
                return texts;
            }
        }

        public void SetTitle(string title) => Title = title;
        public void SetTitle(int titleId) => Title = Context.GetString(titleId);
        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;

        internal void RecordMessage(string message) => Message = message;
        internal void RecordView(View view) => View = view;

        internal void SetButton(DialogButtonType which, string text, Action<IDialogInterface, int> handler) => buttons[which] = (text, handler);

        internal void SetItems(string[] items, int checkedItem, Action<IDialogInterface, int> handler, bool single)
        {
            Items = items;
            CheckedItem = checkedItem;
            itemHandler = handler;
            singleChoice = single;
        }

        internal void SetMultiChoiceItems(string[] items, bool[] checkedItems, IDialogInterfaceOnMultiChoiceClickListener listener)
        {
            Items = items;
            CheckedItems = checkedItems ?? new bool[items.Length];
            multiChoiceListener = listener;
        }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            Host.Show(this);
        }

        /// <summary>
        /// Only clears IsShowing. Android's Dismiss also runs an OnDismissListener when one is set,
        /// and this stub has no way to register one.
        /// </summary>
        public virtual void Dismiss() => IsShowing = false;

        public virtual void Cancel()
        {
            if (!IsShowing)
                return;
            cancelListener?.OnCancel(this);
            Dismiss();
        }

        /// <summary>Presses a button, as a tap does: its handler runs, then the dialog closes.</summary>
        public void PressButton(DialogButtonType which)
        {
            CheckShowing();
            if (!buttons.TryGetValue(which, out var button))
                throw new InvalidOperationException($"The dialog has no {which} button.");
            button.Handler?.Invoke(this, (int)which);
            Dismiss();
        }

        /// <summary>
        /// Taps an item of the list: a single-choice list checks it and stays open, a plain list
        /// closes, a multi-choice list toggles it.
        /// </summary>
        public void PickItem(int index)
        {
            CheckShowing();
            if (Items == null || index < 0 || index >= Items.Length)
                throw new ArgumentOutOfRangeException(nameof(index));
            if (CheckedItems != null)
            {
                CheckItem(index, !CheckedItems[index]);
                return;
            }
            if (singleChoice)
                CheckedItem = index;
            itemHandler?.Invoke(this, index);
            if (!singleChoice)
                Dismiss();
        }

        /// <summary>Checks or unchecks an item of a multi-choice list; its listener is told.</summary>
        public void CheckItem(int index, bool isChecked)
        {
            CheckShowing();
            if (CheckedItems == null)
                throw new InvalidOperationException("The dialog has no multi-choice list.");
            CheckedItems[index] = isChecked;
            multiChoiceListener?.OnClick(this, index, isChecked);
        }

        void CheckShowing()
        {
            if (!IsShowing)
                throw new InvalidOperationException("The dialog is not showing.");
        }

        internal static Action<IDialogInterface, int> Handler(EventHandler<DialogClickEventArgs> handler) =>
            handler == null ? null : (dialog, which) => handler(dialog, new DialogClickEventArgs(which));

        internal static Action<IDialogInterface, int> Handler(IDialogInterfaceOnClickListener listener) =>
            listener == null ? null : listener.OnClick;
    }

    public class AlertDialog : Dialog
    {
        protected internal AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly List<Action<Dialog>> steps = new List<Action<Dialog>>();

            public Builder(Context context) { this.context = context; }

            Builder Step(Action<Dialog> step) { steps.Add(step); return this; }

            public Builder SetTitle(string title) => Step(d => d.SetTitle(title));
            public Builder SetTitle(int titleId) => Step(d => d.SetTitle(titleId));
            public Builder SetView(View view) => Step(d => d.RecordView(view));
            public Builder SetCancelable(bool cancelable) => Step(d => d.SetCancelable(cancelable));
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener onCancelListener) => Step(d => d.SetOnCancelListener(onCancelListener));
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, Handler(handler));
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, context.GetString(textId), Handler(handler));
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogButtonType.Positive, text, Handler(listener));
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, context.GetString(textId), Handler(handler));
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetItems(items, checkedItem, Handler(handler), true));
            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, IDialogInterfaceOnMultiChoiceClickListener listener) => Step(d => d.SetMultiChoiceItems(items, checkedItems, listener));

            Builder Button(DialogButtonType which, string text, Action<IDialogInterface, int> handler) => Step(d => d.SetButton(which, text, handler));

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                foreach (var step in steps)
                    step(dialog);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
