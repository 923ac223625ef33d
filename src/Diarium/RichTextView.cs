/*
 * A rich-text editor keeps a spannable buffer in step with HTML, drives a formatting toolbar and
 * records undo history. SetHtml must run first: it wires the toolbar buttons, loads the HTML,
 * attaches itself as text watcher and creates the history delayer, and later handlers rely on
 * those fields. Each edit passes through BeforeTextChanged, OnTextChanged and AfterTextChanged.
 * These save and re-apply the editor's inline spans around the change, style newly typed text from
 * the toggled buttons and end lists on a double Enter. currentHtml caches the serialized HTML and
 * is cleared on every change, while NotifyHistory and the Delayer group bursts of edits into at
 * most 50 undo steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using  AndroidX.Core.Util;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.Text;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Bumptech.Glide;
using Google.Android.Material.Button;
using Google.Android.Material.TextField;
using HtmlAgilityPack;
using Java.Lang;
using Java.Util.Concurrent;
using Java.Util;
using Microsoft.AppCenter;
using MeltaRo;
using Xamarin.Essentials;
using Object = Java.Lang.Object;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using Size = Android.Util.Size;
using AndroidX.AppCompat.Widget;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;
using ClipboardManager = Android.Content.ClipboardManager;

namespace  Diarium
{
    /// <summary>
/// Custom text view that has support for formatting and includes a formatting toolbar.
/// </summary>
[Register ("zenvafen.diarium.RichTextView")]
public class RichTextView : TextInputEditText, ViewTreeObserver.IOnGlobalLayoutListener, ITextWatcher, INoCopySpan
    {
        /// <summary>
        /// Created in BeforeTextChanged from the old text and fed in OnTextChanged;
        /// AfterTextChanged reads from it whether characters or a newline were added and where the
        /// input started.
        /// </summary>
        private TextChangedEvent textChangedEvent;
        /// <summary>
        /// Cached HTML of the buffer; null means stale, and GetHtml rebuilds it. Every path that
        /// changes text or spans sets it back to null.
        /// </summary>
        private string            currentHtml;
        /// <summary>
        /// Created last in SetHtml, so OnSelectionChanged treats a non-null value as a sign that
        /// setup has finished and the toolbar buttons exist.
        /// </summary>
        private Delayer           historyDelayer;
        /// <summary>
        /// Holds states recorded before each edit burst; the newest state is never in the list but
        /// in lastState, which redo shows once the cursor reaches Count.
        /// </summary>
        private List<HistoryItem> historyList = new List<HistoryItem>();
        private HistoryItem       lastState;
        /// <summary>
        /// Pre-edit state captured by the first NotifyHistory of a burst and pushed by
        /// UpdateHistory; null means no burst is pending.
        /// </summary>
        private HistoryItem       stateToRecord;
        /// <summary>
        /// Index into historyList; a value equal to Count means the editor shows the latest state.
        /// </summary>
        private int               historyCursor;
        /// <summary>
        /// Set while text is replaced by code (loading, undo, redo, list edits) so that the watcher
        /// callbacks skip span carry-over and history recording.
        /// </summary>
        private bool              isUndoRedo;

        private MaterialButton   listBtn;
        private MaterialButton   boldBtn;
        private MaterialButton   italicBtn;
        private MaterialButton   underlineBtn;
        private MaterialButton   strikethroughBtn;
        private MaterialButton   linkBtn;
        private MaterialButton   undoBtn;
        private MaterialButton   redoBtn;
        private PopupMenu        listMenu;
        private HorizontalScrollView toolbar;

        /// <summary>
        /// Spans collected in BeforeTextChanged with their ranges in post-edit positions,
        /// re-applied in OnTextChanged.
        /// </summary>
        private List<CarryOverSpan> carryOverSpans = new List<CarryOverSpan>();

        private View contentView;
        private Rect windowRect         = new Rect();
        /// <summary>
        /// Threshold of 100 dp in pixels; a larger gap between the root view and the visible frame
        /// is read as an open on-screen keyboard.
        /// </summary>
        private float estimatedKeyboardHeight = Tools.DpToPx(100f);

        /// <summary>
        /// State that compares each change with the previous one. frameworkEvent marks a
        /// multi-character removal without a selection, previousInputWasSuggestion remembers that
        /// the last change was one, and isRestoringSuggestedText marks a change that re-inserts
        /// exactly what that removal took out.
        /// </summary>
        private bool isRestoringSuggestedText;
        private bool frameworkEvent;
        private bool previousInputWasSuggestion;
        private bool previousInputEventWasRegular;
        /// <summary>
        /// Start and removed count of the last BeforeTextChanged; -1 until the first change.
        /// </summary>
        private int  previousStart = -1;
        private int  previousCount = -1;
        
        public RichTextView (Context context, IAttributeSet attrs)
            : base (context, attrs)
        {
        }
        
        public RichTextView (IntPtr javaReference, JniHandleOwnership transfer)
            : base (javaReference, transfer)
        {
        }

        /// <summary>
        /// The editor's link handling depends on EnhancedMovementMethod, and with SaveEnabled false
        /// the view's own state is not saved or restored, so content always comes from the HTML
        /// passed here. On a device with the pc feature the toolbar is always visible and the
        /// editor sits below it. Elsewhere the toolbar is pinned to the bottom with the editor
        /// above it, and its visibility follows the keyboard through OnGlobalLayout, which also
        /// runs on every focus change.
        /// </summary>
        public void SetHtml(Activity activity, string html)
        {
            if (activity is DetailsActivity) Hint = Helper.GetRandomPlaceholder();
            MovementMethod = new EnhancedMovementMethod(); // Important to enable links
            SaveEnabled    = false;

            toolbar = activity.FindViewById<HorizontalScrollView>(Resource.Id.format_toolbar);
            toolbar.SetBackgroundColor(Helper.GetToolbarColor(activity));
            var scroll  = activity.FindViewById<View>(Resource.Id.editor_container);
            var layoutParams = (RelativeLayout.LayoutParams)scroll.LayoutParameters;

            contentView  = activity.FindViewById(Android.Resource.Id.Content);
            var isChromebook = activity.PackageManager.HasSystemFeature("android.hardware.type.pc");
            if (isChromebook)
            {
                toolbar.Visibility = ViewStates.Visible;

                layoutParams.AddRule(LayoutRules.AlignParentBottom);
                layoutParams.AddRule(LayoutRules.Below, Resource.Id.format_toolbar);
            }
            else
            {
                var toolbarParams = (RelativeLayout.LayoutParams)toolbar.LayoutParameters;
                toolbarParams.AddRule(LayoutRules.AlignParentBottom);

                layoutParams.AddRule(LayoutRules.Above, Resource.Id.format_toolbar );

                contentView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
                FocusChange += (s,  e) => { OnGlobalLayout(); };

                toolbar.LayoutParameters = toolbarParams;
            }
            
            scroll.LayoutParameters = layoutParams;
            
            listBtn       = toolbar.FindViewById<MaterialButton>(Resource.Id.list);
            // The list menu is anchored to the list button and shows its optional item icons.
            listMenu      = new PopupMenu (toolbar.Context, listBtn);
            listMenu.Inflate (Resource.Menu.menu_list);
            ((AndroidX.AppCompat.View.Menu.MenuBuilder)listMenu.Menu).SetOptionalIconsVisible (true);
            
            listMenu.MenuItemClick += (s, e) =>
                                      {
                                          // Every item except the numbered-list one is passed as
                                          // UnorderedList.
                                          ToggleList(e.Item.ItemId == Resource.Id.numberedlist ? TextFormat.OrderedList : TextFormat.UnorderedList);
                                      };

            listBtn.Click += (s, e) => 
                              {
                                  // The click flips the checked state at once; UpdateToolbar later
                                  // resets it from the spans actually under the selection.
                                  listBtn.Checked = !listBtn.Checked;
                                  listMenu.Show();
                              };
            
            boldBtn = toolbar.FindViewById<MaterialButton>(Resource.Id.bold);
            boldBtn.Click += (s, e) => ToggleFormat(TextFormat.Bold);
            italicBtn = toolbar.FindViewById<MaterialButton>(Resource.Id.italic);
            italicBtn.Click += (s, e) => ToggleFormat(TextFormat.Italic);
            underlineBtn = toolbar.FindViewById<MaterialButton>(Resource.Id.underline);
            underlineBtn.Click += (s, e) => ToggleFormat(TextFormat.Underline);
            strikethroughBtn = toolbar.FindViewById<MaterialButton>(Resource.Id.strikethrough);
            strikethroughBtn.Click += (s, e) => ToggleFormat(TextFormat.Strikethrough);

            linkBtn = toolbar.FindViewById<MaterialButton>(Resource.Id.link);
            linkBtn.Click += (s, e) => 
                             {
                                 linkBtn.Checked = !linkBtn.Checked;
                                 // The cache is cleared before the dialog opens because the dialog
                                 // can change the buffer's links.
                                 currentHtml = null;
                                 LinkFormatter.ShowLinkDialog(this);
                             };

            undoBtn = toolbar.FindViewById<MaterialButton>(Resource.Id.undo);
            undoBtn.Click += UndoBtn_Click;

            redoBtn = toolbar.FindViewById<MaterialButton>(Resource.Id.redo);
            redoBtn.Click += RedoBtn_Click;

            // The initial text is loaded before the watcher is attached and before historyDelayer
            // exists, so loading triggers no watcher logic and records no history.
            UpdateHtml(html);

            AddTextChangedListener(this);
            // Created last; OnSelectionChanged checks it to know that setup is done.
            historyDelayer = new Delayer(500, UpdateHistory);
        }

        /// <summary>
        /// Replaces the whole buffer with isUndoRedo set, so the watcher callbacks skip carry-over
        /// and history. It then puts the cursor at the end and refreshes the format and undo/redo
        /// buttons from the new content.
        /// </summary>
        public void UpdateHtml(string html)
        {
            isUndoRedo = true;
            TextFormatted = MyHtml.FromHtml(currentHtml = html);
            isUndoRedo = false;
            SetSelection(Length ());
            UpdateToolbar(SelectionStart, SelectionEnd);
            CheckUndoRedoButtons();
        }

        /// <summary>
        /// History is notified before the list change so that undo returns to the text as it was
        /// before the toggle; the toolbar is refreshed because the list state changed.
        /// </summary>
        private void ToggleList(TextFormat textFormat)
        {
            NotifyHistory();
            ListFormatter.ToggleListInternal(this, textFormat);

            currentHtml = null;
            UpdateToolbar(SelectionStart, SelectionEnd);
        }
        
        /// <summary>
        /// An unfocused view acts on the whole text. Otherwise the selection is ordered into min
        /// and max and clamped at 0, since the anchor can sit after the cursor.
        /// </summary>
        public override bool OnTextContextMenuItem(int id) {
            var start = 0;
            var end   = Length ();
            if (IsFocused) {
                start = System.Math.Max(0, System.Math.Min(SelectionStart, SelectionEnd));
                end   = System.Math.Max(0, System.Math.Max(SelectionStart, SelectionEnd));
            }

            // Context-menu Undo and Redo are consumed without doing anything, which leaves undo
            // and redo to the toolbar buttons.
            if (id == Android.Resource.Id.Undo || id == Android.Resource.Id.Redo) return true;
            if (id == Android.Resource.Id.Paste) {
                var clipboard = Context.GetSystemService (Context.ClipboardService) as ClipboardManager;
                if (clipboard.HasPrimaryClip) {
                    var clip = clipboard.PrimaryClip;
                    if (clip != null && clip.ItemCount > 0) {
                        var value = clip.GetItemAt (0);
                        if (value != null) {
                            var text = value.Text;
                            // Clipboard text that is a single absolute URI is inserted as a link
                            // over its whole length.
                            if (text != null && System.Uri.IsWellFormedUriString(text, System.UriKind.Absolute)) {
                                var spannable = new SpannableStringBuilder (text);
                                spannable.SetSpan (new URLSpan (text), 0, text.Length, SpanTypes.ExclusiveExclusive);
                                EditableText.Replace(start, end, spannable);
                                return true;
                            }

                            // Styled clipboard text is used first; if it is not a
                            // SpannableStringBuilder, the item's spanned text is copied into one
                            // instead.
                            var pasteSpannable = value.CoerceToStyledTextFormatted(Context) as SpannableStringBuilder;
                            if (pasteSpannable == null)
                            {
                                ISpanned spanned = value.TextFormatted as ISpanned;
                                if (spanned != null) pasteSpannable = new SpannableStringBuilder(spanned);
                            }

                            if (pasteSpannable != null && pasteSpannable.Length() > 0)
                            {
                                // Each pasted span is removed and, if recognised, replaced by the
                                // editor's own span type over the same range; unrecognised spans
                                // are dropped. URL spans are kept only while the link button is
                                // unchecked, image spans have their covered text deleted, and
                                // bullets become unordered list spans.
                                var pasteSpans = pasteSpannable.GetSpans(0, pasteSpannable.Length(), Class.FromType(typeof(Object)));
                                foreach (var pasteSpan in pasteSpans) {
                                    var spanStart = pasteSpannable.GetSpanStart(pasteSpan);
                                    var spanEnd   = pasteSpannable.GetSpanEnd(pasteSpan);
                                    pasteSpannable.RemoveSpan(pasteSpan);
                                    
                                    // A span that no longer has a position reports -1 and is
                                    // skipped.
                                    if (spanStart < 0 || spanEnd < 0) continue;

                                    if (pasteSpan is StyleSpan styleSpan && styleSpan.Style == (TypefaceStyle.Bold))
                                        pasteSpannable.SetSpan(new BoldSpan (), spanStart, spanEnd, SpanTypes.ExclusiveExclusive);
                                    else if (pasteSpan is StyleSpan italicSpan && italicSpan.Style == (TypefaceStyle.Italic))
                                        pasteSpannable.SetSpan(new ItalicSpan (), spanStart, spanEnd, SpanTypes.ExclusiveExclusive);
                                    else if (pasteSpan is UnderlineSpan)
                                        pasteSpannable.SetSpan(new MyUnderlineSpan (), spanStart, spanEnd, SpanTypes.ExclusiveExclusive);
                                    else if (pasteSpan is StrikethroughSpan)
                                        pasteSpannable.SetSpan(new MyStrikethroughSpan (), spanStart, spanEnd, SpanTypes.ExclusiveExclusive);
                                    else if (pasteSpan is URLSpan && linkBtn.Checked == false) 
                                        pasteSpannable.SetSpan(pasteSpan, spanStart, spanEnd, SpanTypes.ExclusiveExclusive);
                                    else if (pasteSpan is ImageSpan)
                                        pasteSpannable.Delete(spanStart, spanEnd);
                                    else if (pasteSpan is BulletSpan) {
                                        try {
                                            pasteSpannable.SetSpan(new UnorderedListSpan (), spanStart, spanEnd, SpanTypes.ExclusiveExclusive | SpanTypes.InclusiveInclusive);
                                        } catch (RuntimeException) {} // Span can't start at end of string.
                                    }
                                }

                                // When both the pasted text and the buffer contain lists,
                                // InsertText is used, which also moves the cursor to the end of
                                // the pasted text; otherwise the range is replaced directly.
                                if (pasteSpannable.GetSpans(0, pasteSpannable.Length(), ListSpan.JavaClass).Length != 0 && EditableText.GetSpans(0, EditableText.Length(), ListSpan.JavaClass).Length != 0)
                                    InsertText(pasteSpannable, start, end);
                                else {
                                    EditableText.Replace (start, end, pasteSpannable);
                                    
                                    // After a direct replace, a buffer with any list gets a
                                    // trailing zero-width space unless it already ends in one;
                                    // OnSelectionChanged keeps the cursor in front of that
                                    // character.
                                    if (EditableText.GetSpans(0, EditableText.Length(), Java.Lang.Class.FromType(typeof (ListSpan))).Length != 0 && EditableText.CharAt(EditableText.Length() - 1) != '\u200B') EditableText.Append ('\u200B');
                                }

                                return true;
                            }
                        }
                    }
                }

                // With no usable clip, no text or an empty styled text, the paste falls through to
                // the framework's paste-as-plain-text in the base call.
                id = Android.Resource.Id.PasteAsPlainText;
            }
            else if (id == Android.Resource.Id.Cut) {
                // Cut reuses the editor's copy conversion and then deletes the range itself.
                CopySelection (start, end);
                EditableText.Delete (start, end);
                return true;
            }
            else if (id == Android.Resource.Id.Copy) {
                CopySelection (start, end);
                
                // Empty selection to hide selection handles (modification of MTextView.onTextContextMenuItem(int id))
                SetSelection (0, 0);
                SetSelection (start, end);
                return true;
            }
            
            // Every other menu action keeps the framework's default handling.
            return base.OnTextContextMenuItem (id);
        }

        /// <summary>
        /// The clipboard gets two forms: HTML built from the editor's own spans, and styled text
        /// where those spans are swapped for platform StyleSpan, UnderlineSpan, StrikethroughSpan
        /// and BulletSpan.
        /// </summary>
        private void CopySelection(int min, int max)
        {
            var cut = new SpannableStringBuilder(EditableText.SubSequenceFormatted(min, max)); // Make string copy as we don't wanna cut the original
            var html = MyHtml.ToHtml(cut); // We first need a HTML copy and then a copy with only Spannables that we do not support removed to copy to clipboard

            var copySpans = cut.GetSpans(0, cut.Length(), Class.FromType(typeof(Object)));
            foreach (var copySpan in copySpans) {
                var spanStart = cut.GetSpanStart(copySpan);
                var spanEnd   = cut.GetSpanEnd(copySpan);

                if (copySpan is BoldSpan)
                    cut.SetSpan(new StyleSpan(TypefaceStyle.Bold), spanStart, spanEnd, SpanTypes.ExclusiveExclusive);
                else if (copySpan is ItalicSpan)
                    cut.SetSpan(new StyleSpan(TypefaceStyle.Italic), spanStart, spanEnd, SpanTypes.ExclusiveExclusive);
                else if (copySpan is MyUnderlineSpan)
                    cut.SetSpan(new UnderlineSpan(), spanStart, spanEnd, SpanTypes.ExclusiveExclusive);
                else if (copySpan is MyStrikethroughSpan)
                    cut.SetSpan(new StrikethroughSpan(), spanStart, spanEnd, SpanTypes.ExclusiveExclusive);
                else if (copySpan is URLSpan)
                    continue;
                else if (copySpan is UnorderedListSpan || copySpan is OrderedListSpan)
                    cut.SetSpan(new BulletSpan(), spanStart, spanEnd, SpanTypes.ExclusiveExclusive | SpanTypes.InclusiveInclusive);
                
                // Every other span, converted or not, is removed, leaving only the platform
                // replacements and the URL spans.
                cut.RemoveSpan(copySpan);
            }

            var clipboard = (ClipboardManager)Context.GetSystemService(Context.ClipboardService);
            clipboard.PrimaryClip = ClipData.NewHtmlText (new Java.Lang.String("diarium"), cut, html);
        }

        /// <summary>
        /// Either argument may be null: with only oldLink the span is removed and the text stays,
        /// and with newLink the range is replaced by text that carries the new link.
        /// </summary>
        public void SetLink(URLSpan oldLink, SpannableStringBuilder newLink, int start, int end)
        {
            NotifyHistory();
            if (oldLink != null) EditableText.RemoveSpan(oldLink);
            if (newLink != null) EditableText.Replace(start, end, newLink);
            UpdateToolbar(SelectionStart, SelectionEnd);
            currentHtml = null;
        }

        /// <summary>
        /// Applies to the current selection; unlike ToggleList and SetLink, it does not refresh the
        /// toolbar.
        /// </summary>
        private void ToggleFormat(TextFormat format)
        {
            NotifyHistory();
            InlineFormatter.Toggle (this, format, SelectionStart, SelectionEnd);
            currentHtml = null;
        }

        /// <summary>
        /// Each button's checked state mirrors whether that style appears in the given range.
        /// AfterTextChanged uses these states to decide which styles typed text receives, so they
        /// must be current before typing continues.
        /// </summary>
        public void UpdateToolbar (int selStart, int selEnd)
        {
            var formattingInfo = new FormattingInfo
                                 {
                                     IsBold = InlineFormatter.ContainsInlineStyle(this, TextFormat.Bold, selStart, selEnd),
                                     IsItalic = InlineFormatter.ContainsInlineStyle(this, TextFormat.Italic, selStart, selEnd),
                                     IsUnderline = InlineFormatter.ContainsInlineStyle(this, TextFormat.Underline, selStart, selEnd),
                                     IsStrikethrough = InlineFormatter.ContainsInlineStyle(this, TextFormat.Strikethrough, selStart, selEnd),
                                     HasLink = LinkFormatter.ContainsLink(this, selStart, selEnd),
                                     IsUnorderedList = ListFormatter.ContainsList(this, UnorderedListSpan.JavaClass, selStart, selEnd),
                                     IsOrderedList = ListFormatter.ContainsList(this, OrderedListSpan.JavaClass, selStart, selEnd),
                                 };
            
            boldBtn.Checked = formattingInfo.IsBold;
            italicBtn.Checked = formattingInfo.IsItalic;
            underlineBtn.Checked = formattingInfo.IsUnderline;
            strikethroughBtn.Checked = formattingInfo.IsStrikethrough;
            linkBtn.Checked = formattingInfo.HasLink;

            // Ordered lists take priority over unordered ones in the menu check; the button shows
            // the numbered icon only for ordered lists and the dotted icon otherwise.
            listMenu.Menu.FindItem(formattingInfo.IsOrderedList ? Resource.Id.numberedlist : formattingInfo.IsUnorderedList ? Resource.Id.dottedlist : Resource.Id.nolist)
                         .SetChecked(true);
            listBtn.SetIconResource(formattingInfo.IsOrderedList ? Resource.Drawable.ic_numbered_list : Resource.Drawable.ic_dotted_list);
            listBtn.Checked = formattingInfo.IsOrderedList || formattingInfo.IsUnorderedList;
        }

        /// <summary>
        /// Serializes only when the cache is null and keeps the result until the next change clears
        /// it.
        /// </summary>
        public string GetHtml () 
        { 
            return currentHtml ??= MyHtml.ToHtml (EditableText); 
        }
        
        /// <summary>
        /// The selection never covers a trailing zero-width space. For "a" plus that space (length
        /// 2), a cursor at 2 becomes (1,1) and a selection 0..2 becomes 0..1; the nested
        /// SetSelection comes back here with valid positions and updates the toolbar then. The
        /// toolbar is only touched once setup has finished.
        /// </summary>
        protected override void OnSelectionChanged(int selStart, int selEnd)
        {
            base.OnSelectionChanged(selStart, selEnd);
            
            var textLength = Length();
            if (textLength > 0 && selEnd == textLength && EditableText.CharAt(textLength - 1) == '\u200B')
                SetSelection(selStart == textLength ? selStart - 1 : selStart, selEnd - 1);
            else if (historyDelayer != null)
                UpdateToolbar(selStart, selEnd);
        }
        
        /// <summary>
        /// The snapshot is taken even during code-driven changes, so OnTextChanged and
        /// AfterTextChanged always have one to read.
        /// </summary>
        void ITextWatcher.BeforeTextChanged(ICharSequence text, int start, int count, int after)
        {
            textChangedEvent = new TextChangedEvent (text);

            if (isUndoRedo) return;
            
            var selStart             = SelectionStart;
            var selEnd               = SelectionEnd;
            var selRange             = selStart != selEnd;

            // For example, if a removal of 5 characters at 10 sets frameworkEvent,
            // AfterTextChanged stores it as previousInputWasSuggestion. A following change at 10
            // that inserts 5 characters then counts as restoring suggested text.
            frameworkEvent = selStart != start + 1 && after == 0 && !selRange && count > 1;
            isRestoringSuggestedText = previousStart == start && previousCount == after && previousInputWasSuggestion;

            // Only a regular single-point edit replaces the collected spans; a framework event
            // that directly follows one adds to them instead.
            if (!frameworkEvent && !isRestoringSuggestedText && !selRange)
            {
                carryOverSpans.Clear();
                CarryOverInlineSpans(text as ISpannable, start, count, after);

                previousInputEventWasRegular = true;
            }
            else if (frameworkEvent && previousInputEventWasRegular) // Workaround for renewed onTextChanged() call on finishing composition
            {
                CarryOverInlineSpans(text as ISpannable, start, count, after);

                previousInputEventWasRegular = false;
            }
            else if (isRestoringSuggestedText) previousInputEventWasRegular = false;
            
            previousStart = start;
            previousCount = count;

            // The first change of a burst captures the pre-edit state, and later ones only restart
            // the delayer.
            NotifyHistory();
        }

        void ITextWatcher.OnTextChanged(ICharSequence s, int start, int before, int count)
        {
            // The cache is cleared before the isUndoRedo check, so it is dropped even for
            // code-driven replacements.
            currentHtml = null;
            if (textChangedEvent == null || isUndoRedo) return;
            textChangedEvent.OnTextChanged(s, start, before, count);

            if (!frameworkEvent)
                if (s is ISpannable editableText)
                    foreach (var span in carryOverSpans)
                    {
                        // Spans whose recorded range falls outside the new text or is empty are
                        // skipped; a SetSpan failure is logged and the loop continues.
                        if (span.Start >= 0 && span.End <= editableText.Length() && span.Start < span.End)
                        {
                            try { editableText.SetSpan(span.Span, span.Start, span.End, SpanTypes.ExclusiveExclusive); }
                            catch (System.Exception e) { Tools.LogException(e, null); }
                        }
                    }

            // After a suggestion is restored, the collected spans are dropped so that later
            // changes do not apply them again.
            if (isRestoringSuggestedText) carryOverSpans.Clear();
        }

        /// <summary>
        /// The order matters: toggled styles go onto the typed range first, then list exit
        /// handling, then span merging after deletions.
        /// </summary>
        void ITextWatcher.AfterTextChanged(IEditable s)
        {
            if (isUndoRedo) return;
            
            isRestoringSuggestedText = false;
            previousInputWasSuggestion = frameworkEvent;

            // Only typed characters, from inputStart to end, get the styles whose buttons are
            // checked; with bold on, typing "x" makes just that character bold.
            if (textChangedEvent.isAddingCharacters)
            {
                if (boldBtn.Checked)          InlineFormatter.ApplyInlineStyle(this, TextFormat.Bold, textChangedEvent.inputStart, textChangedEvent.end);
                if (italicBtn.Checked)        InlineFormatter.ApplyInlineStyle(this, TextFormat.Italic, textChangedEvent.inputStart, textChangedEvent.end);
                if (underlineBtn.Checked)     InlineFormatter.ApplyInlineStyle(this, TextFormat.Underline, textChangedEvent.inputStart, textChangedEvent.end);
                if (strikethroughBtn.Checked) InlineFormatter.ApplyInlineStyle(this, TextFormat.Strikethrough, textChangedEvent.inputStart, textChangedEvent.end);
            }
            // isUndoRedo stays set during these list edits, so the deletes, inserts and toggles
            // below do not feed back into carry-over or history.
            if (listBtn.Checked && SelectionStart == SelectionEnd) // If there is a list
            {
                isUndoRedo = true;
                var listRemoved = false;
                if (textChangedEvent.isNewline && SelectionStart > 0) // If enter was pressed (not selection replaced)
                { // Check if enter was pressed twice - if so remove list
                    // Trace: "item" plus a newline, then Enter, gives "item\n\n" plus a trailing
                    // zero-width space (length 7) with the cursor at 6. CharAt(4) is a newline and
                    // SelectionEnd equals Length-1, so the new newline is deleted and the list
                    // ends.
                    if (SelectionStart == 1 || EditableText.CharAt(SelectionStart - 2) == '\n') // Two beginning newlines == 1.
                        if (SelectionEnd == Length() - 1 || EditableText.CharAt(SelectionStart) == '\n') { // Enter on empty line
                            EditableText.Delete(SelectionStart - 1 /* Delete newline */, SelectionStart);
                            ToggleList(TextFormat.None);
                            listRemoved = true;
                        }
                }
                if (!listRemoved && textChangedEvent.numberOfAddedCharacters == -1 && textChangedEvent.prevText[textChangedEvent.start] == '\n') { // This means a newline got removed
                    EditableText.Insert(SelectionStart, "\n"); // Single newlines in lists are ignored so we add another one :)
                    ToggleList(TextFormat.None);
                }
                
                isUndoRedo = false;
            }

            // Merging runs only when the change replaced or removed at least one character.
            if (textChangedEvent.before > 0)
            {
                InlineFormatter.MergeInlineSpans(EditableText);
                ListFormatter.MergeListSpans(EditableText);
            }

            if (SelectionStart == 0 && Length() == 1 && Text[0] == '\u200B')
                if (EditableText.GetSpans(0, 1, ListSpan.JavaClass).Length == 0) EditableText.Delete(0, 1); // Remove unnecessary zero-width space that is *automatically* added by Android when highlighting a text range from position 0.
        }

        /// <summary>
        /// Collects the editor's own spans (MySpan) that overlap the changed range and turns their
        /// ranges into post-edit positions. The case depends on offset, which is the inserted count
        /// minus the removed count.
        /// </summary>
        private void CarryOverInlineSpans(ISpannable editableText, int start, int count, int after)
        {
            var offset = after - count;
            
            // When at least as much text is inserted as removed, the spans keep their current
            // positions.
            if (offset >= 0 && count > 0)
            {
                var bufferSpans = editableText.GetSpans(start, start + count, InlineFormatter.CharacterStyleClass);
                
                var remainingSpans = bufferSpans.Where(x => x is MySpan);
                foreach (var remainingSpan in remainingSpans)
                {
                    var spanStart = editableText.GetSpanStart(remainingSpan);
                    var spanEnd = editableText.GetSpanEnd(remainingSpan);
                        
                    carryOverSpans.Add(new CarryOverSpan { Span = remainingSpan as CharacterStyle, Start = spanStart, End = spanEnd });
                }
            }
            else if (offset < 0 && count > 0)
            {
                // Net removal of one character: the span end drops by one when the removed
                // character lay inside the span. For a span 0..5 over "hello", deleting "o" (start
                // 4, count 1, after 0) gives 0..4. A span ending exactly at start with a space
                // there keeps its end.
                if (count - after <= 1)
                {
                    // Backspace
                    var bufferSpans = editableText.GetSpans(start, start + after, InlineFormatter.CharacterStyleClass);

                    var remainingSpans = bufferSpans.Where(x => x is MySpan);
                    foreach (var remainingSpan in remainingSpans)
                    {
                        var spanStart = editableText.GetSpanStart(remainingSpan);
                        var spanEnd = editableText.GetSpanEnd(remainingSpan);
                        if (start != spanEnd || editableText.CharAt(start) != ' ')
                        {
                            if (start + after < spanEnd && start < spanEnd && count - after == 1) --spanEnd;
                        }

                        carryOverSpans.Add(new CarryOverSpan { Span = remainingSpan as CharacterStyle, Start = spanStart, End = spanEnd });
                    }
                }
                else
                {
                    // Select and delete
                    var bufferSpans = editableText.GetSpans(start, start + count, InlineFormatter.CharacterStyleClass);
                    var remainingSpans = bufferSpans.Where(x => x is MySpan);

                    foreach (var remainingSpan in remainingSpans)
                    {
                        // A span reaching past the removed range is shortened by the removed
                        // length, except when exactly two spaces are removed. For a span 0..10
                        // with 3 characters removed at 2, the end becomes 7.
                        var doubleSpacing          = count == 2 && editableText.CharAt(start) == ' ' && editableText.CharAt(start + 1) == ' ';
                        var spanStart = editableText.GetSpanStart(remainingSpan);
                        var spanEnd = editableText.GetSpanEnd(remainingSpan) >= start + count && !doubleSpacing ? editableText.GetSpanEnd(remainingSpan) - (count - after) : editableText.GetSpanEnd(remainingSpan);
                           
                        carryOverSpans.Add(new CarryOverSpan { Span = remainingSpan as CharacterStyle, Start = spanStart, End = spanEnd });
                    }
                }
            }
        }

        /// <summary>
        /// With a hardware keyboard attached, the toolbar shows whenever the editor has focus.
        /// Otherwise the keyboard counts as open when the root view extends more than the threshold
        /// below the visible frame, and the toolbar shows only while it is open and the editor has
        /// focus.
        /// </summary>
        public void OnGlobalLayout()
        {
            var isChromebook = Context.PackageManager.HasSystemFeature("android.hardware.type.pc");
            if (isChromebook) return;

            if (Resources.Configuration.HardKeyboardHidden == Android.Content.Res.HardKeyboardHidden.No) {
                toolbar.Visibility = this.IsFocused.SetVisible();
                return;
            }

            contentView.GetWindowVisibleDisplayFrame(windowRect);
                
            var keyboardOpen = contentView.RootView.Height - windowRect.Bottom > estimatedKeyboardHeight;
            toolbar.Visibility = (keyboardOpen && this.IsFocused).SetVisible();
        }

        /// <summary>
        /// Empty input is ignored and leaves the range undeleted; otherwise the cursor ends up
        /// right after the inserted text.
        /// </summary>
        public void InsertText(SpannableStringBuilder newText, int start, int end)
        {
            if (newText.Length() == 0) return;
            if (start != end) EditableText.Delete(start, end);
            EditableText.Insert(start, newText);
            SetSelection(start + newText.Length());
        }

        /// <summary>
        /// Steps forward through the list. Past the last entry it shows lastState, the state
        /// recorded when the latest burst settled, and sets the cursor to Count. The selection is
        /// restored only if it still fits the text.
        /// </summary>
        private void RedoBtn_Click(object sender, EventArgs e)
        {
            isUndoRedo = true;
            HistoryItem historyItem;
            if (historyCursor < historyList.Count - 1)
            {
                ++historyCursor;
                historyItem = historyList[historyCursor];
            }
            else 
            {
                historyCursor = historyList.Count;
                historyItem = lastState;
            }

            TextFormatted = MyHtml.FromHtml(currentHtml = historyItem.Html);
            if (historyItem.SelectionEnd <= Length()) SetSelection(historyItem.SelectionStart, historyItem.SelectionEnd);
            isUndoRedo = false;
            CheckUndoRedoButtons();
        }

        /// <summary>
        /// Steps the cursor back and shows the entry there, which is the state before that edit.
        /// </summary>
        private void UndoBtn_Click(object sender, EventArgs e)
        {
            isUndoRedo = true;
            var historyItem = historyList[--historyCursor];
            TextFormatted = MyHtml.FromHtml(currentHtml = historyItem.Html);
            if (historyItem.SelectionEnd <= Length()) SetSelection(historyItem.SelectionStart, historyItem.SelectionEnd);
            isUndoRedo = false;
            CheckUndoRedoButtons();
        }
        
        private void CheckUndoRedoButtons()
        {
            // Redo is possible while the cursor is below Count, and undo while it is above 0.
            redoBtn.Enabled = historyList.Count > 0 && historyCursor < historyList.Count;
            undoBtn.Enabled = historyList.Count > 0 && historyCursor > 0;
        }

        /// <summary>
        /// Runs once edits settle. If the current HTML equals the pre-burst state, nothing is
        /// recorded. Otherwise the redo branch after the cursor is cut, the oldest entry is dropped
        /// at 50, and the pre-burst state is appended. Example: with [A,B] and the cursor at 1
        /// after an undo, a new edit leaves [A, pre-edit state] with the cursor at 2.
        /// </summary>
        private void UpdateHistory()
        {
            if (stateToRecord == null) return; // Nothing to do if no state is to be recorded

            // Check if new history state is equal to previous one
            lastState = new HistoryItem(GetHtml(), SelectionStart, SelectionEnd);
            if (lastState.Html == stateToRecord.Html)
                return;
            // Remove every element behind the current history point
            while (historyCursor != historyList.Count)
                historyList.RemoveAt(historyCursor);

            // Keep list at a max size of 50 elements
            if (historyList.Count >= 50) {
                historyList.RemoveAt(0);
                // The cursor moves down with the removed oldest entry so it keeps pointing at the
                // same state.
                --historyCursor;
            }

            // Insert new element into buffer (rebuild redo list)
            historyList.Add(stateToRecord);
            historyCursor = historyList.Count;
            stateToRecord = null;
            CheckUndoRedoButtons();
        }

        /// <summary>
        /// Called before every change, whether from typing, formatting, lists or links. It disables
        /// redo at once, captures the state only if no burst is pending and restarts the delayer so
        /// that UpdateHistory runs after the changes stop.
        /// </summary>
        public void NotifyHistory() 
        {
            if (isUndoRedo) return;
            redoBtn.Enabled = false;
            
            // If no state is to be recorded save current state immediately
            if (stateToRecord == null) stateToRecord = new HistoryItem(GetHtml(), SelectionStart, SelectionEnd);
            
            historyDelayer.ResetAndTick();
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Delete with the cursor at 0 while a list is active ends the list before the default
            // key handling runs.
            if (keyCode == Keycode.Del && SelectionStart == 0 && SelectionEnd == 0 && listBtn.Checked) {
                ToggleList(TextFormat.None);
                if (Length() == 1 && Text[0] == '\u200B')
                    EditableText.Delete(0, 1); // Remove unnecessary zero-width space that is *automatically* added by Android when highlighting a text range from position 0.
            }
            return base.OnKeyDown(keyCode, e);
        }
    }

/// <summary>
/// One undo step: the serialized HTML and the selection to restore with it.
/// </summary>
class HistoryItem {
    public string Html;
    public int SelectionStart, SelectionEnd;

    public HistoryItem(string html, int start, int end) {
        Html = html;
        SelectionStart = start;
        SelectionEnd = end;
    }
}

/// <summary>
/// A span together with the post-edit range that OnTextChanged re-applies it to.
/// </summary>
struct CarryOverSpan {
    public CharacterStyle Span { get; set; }
    public int Start { get; set; }
    public int End { get; set; }
}
}
