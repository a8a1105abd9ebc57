/*
 * Lets the user answer survey 4 about one loyalty transaction taken from the history list.
 * OnViewCreated fills the transaction header and starts LoadQuestionsAsync, which fetches the
 * questions off the UI thread and then builds one view per question. Each view's handler writes
 * into Answers, keyed by question id: ints for star ratings, strings for text, and bools for
 * toggles. The rate button stays disabled until every rating question has a star. On click,
 * SubmitSurveyAsync maps Answers to Resposta objects and sends them. On success it archives the
 * linked inbox message and flags the history list for reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using PririFen.Droid.Code.Components;
using RestaurantApp;
using Unified.Droid.Utils;
using IxroVex.Unified;

namespace PririFen.Droid.Code.History.Fragments {
    public class HistoryReviewFragment : Fragment {
        /// <summary>
        /// Survey id passed to GetSurveyQuestions.
        /// </summary>
        private const int SurveyID = 4;

        #region Component Hooks

        private TextView BrandDateTextView => View.FindViewById<TextView>(Resource.Id.review_brand_date);

        private TextView StoreTextView => View.FindViewById<TextView>(Resource.Id.review_store);

        private TextView TotalPointsTextView => View.FindViewById<TextView>(Resource.Id.review_total_points);

        private TextView DateTextView => View.FindViewById<TextView>(Resource.Id.history_review_date);

        private TextView TotalTextView => View.FindViewById<TextView>(Resource.Id.history_review_total);

        private TextView PointsTextView => View.FindViewById<TextView>(Resource.Id.history_review_points);

        private LinearLayout QuestionsContainer => View.FindViewById<LinearLayout>(Resource.Id.review_questions);

        private Button RateButton => View.FindViewById<Button>(Resource.Id.review_rate);

        #endregion

        /// <summary>
        /// Transaction under review. It supplies the transaction code, store, amounts, points and
        /// an optional inbox message to archive.
        /// </summary>
        private HistoryFragment.HistoryItem HistoryItem { get; set; }

        /// <summary>
        /// Null when loading failed, which makes ApplyQuestions show an error dialog and navigate
        /// back.
        /// </summary>
        private List<Pergunta> Questions { get; set; }

        /// <summary>
        /// At most one answer per question id. It is replaced in ApplyQuestions, so earlier answers
        /// are dropped whenever the questions are rebuilt. Text and toggle questions the user never
        /// touched have no entry and are not sent.
        /// </summary>
        private Dictionary<int, object> Answers { get; set; }

        public HistoryReviewFragment(HistoryFragment.HistoryItem historyItem) {
            HistoryItem = historyItem;
        }

        #region Setup

        /// <summary>
        /// Shows the loading overlay, runs the blocking fetch on a pool thread, then builds the
        /// views and hides the overlay back on the UI thread.
        /// </summary>
        private async void LoadQuestionsAsync() {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            await Task.Run(() => {
                Questions = ((Manager) DroidManager.Instance).LoyaltyManager.GetSurveyQuestions(SurveyID);
            });

            RunOnUIThread(() => {
                ApplyQuestions();

                LoadingComponent.ToggleLoading(false);
            });
        }

        private void ApplyQuestions() {
            Answers = new Dictionary<int, object>();

            QuestionsContainer.RemoveAllViews();

            if(Questions == null) {
                AlertDialogError alertDialog = null;
                // The variable is declared before it is assigned so the click lambda can capture
                // it and dismiss the dialog before navigating back.
                alertDialog = new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) => {
                    alertDialog.Dismiss();

                    RequestReturnNavigation();
                });

                alertDialog.Show();

                return;
            }

            for(var q = 0; q < Questions.Count; q++) {
                var rQuestion = Questions[q];
                View rQuestionView = null;

                switch(rQuestion.Tipo) {
                    case Pergunta.TipoPergunta.Classificacao:
                        rQuestionView = CreateRatingQuestionView(rQuestion);

                        // Any rating question disables the button until ValidateAnswers passes.
                        // With no rating questions the button keeps its initial state.
                        RateButton.Enabled = false;
                        break;

                    case Pergunta.TipoPergunta.Texto:
                        rQuestionView = CreateTextQuestionView(rQuestion);
                        break;

                    case Pergunta.TipoPergunta.Sim_Nao:
                        rQuestionView = CreateToggleQuestionView(rQuestion);
                        break;
                }

                // Every question after the first gets a 25-unit top margin converted to pixels,
                // with width -1 (match parent) and height -2 (wrap content).
                if(q > 0) {
                    rQuestionView.LayoutParameters = new RelativeLayout.LayoutParams(-1, -2) {
                        TopMargin = (int) ScreenUtils.GetPixels(25)
                    };
                }

                QuestionsContainer.AddView(rQuestionView);
            }
        }

        private View CreateRatingQuestionView(Pergunta question) {
            var view = LayoutInflater.Inflate(Resource.Layout.HistoryReviewRatingItemTemplate, null, false);
            var titleTextView = view.FindViewById<TextView>(Resource.Id.rating_title);
            var starsContainer = view.FindViewById<LinearLayout>(Resource.Id.rating_stars);

            titleTextView.Text = question.Texto;

            // The container's tag holds the question id and each star's tag holds its 1-based
            // position; RateStarButtonClickEvent reads both back.
            starsContainer.Tag = question.Id;

            for(var i = 0; i < starsContainer.ChildCount; i++) {
                if(starsContainer.GetChildAt(i) is ImageButton star) {
                    star.Tag = i + 1;

                    star.Click -= RateStarButtonClickEvent;
                    star.Click += RateStarButtonClickEvent;
                }
            }

            return view;
        }

        private View CreateTextQuestionView(Pergunta question) {
            var view = LayoutInflater.Inflate(Resource.Layout.HistoryReviewTextItemTemplate, null, false);
            // The component's Tag carries the question id that the text-change handler reads.
            var textView = new TextFieldComponent(view.FindViewById(Resource.Id.text_input), false) {
                Tag = question.Id,
                TextLabel = question.Texto
            };

            textView.AfterTextChanged -= InputTextFieldAfterTextChangedEvent;
            textView.AfterTextChanged += InputTextFieldAfterTextChangedEvent;

            return view;
        }

        private View CreateToggleQuestionView(Pergunta question) {
            var view = LayoutInflater.Inflate(Resource.Layout.HistoryReviewToggleItemTemplate, null, false);
            var checkBox = view.FindViewById<CheckBox>(Resource.Id.toggle_checkbox);

            // Tag carries the question id that the checked-change handler reads.
            checkBox.Tag = question.Id;
            checkBox.Text = question.Texto;
            checkBox.CheckedChange -= ToggleCheckBoxCheckedChangeEvent;
            checkBox.CheckedChange += ToggleCheckBoxCheckedChangeEvent;

            return view;
        }

        #endregion

        private async void SubmitSurveyAsync() {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            // Ints become Classificacao with RespostaLivre "". Strings become RespostaLivre with
            // no Classificacao. Bools become "1" or "0". Example: {7: 4, 9: true} gives (7,
            // Classificacao 4, "") and (9, null, "1").
            var answers = Answers.Select(query => new Resposta() {
                COD_TRANSACAO = HistoryItem.LoyaltyTransaction.COD_TRANSACCAO,
                IDPergunta = query.Key,
                Classificacao = query.Value is int ? (int?) query.Value : null,
                RespostaLivre = query.Value is string ? (string) query.Value : query.Value is bool ? (bool) query.Value ? "1" : "0" : ""
            }).ToList();

            var isSuccess = false;

            // isSuccess is written inside the task and read after the await on the UI thread.
            // Archive errors are swallowed so they don't turn a sent survey into a failure.
            await Task.Run(() => {
                isSuccess = ((Manager) DroidManager.Instance).LoyaltyManager.SendSurveyResponse(answers);

                if(isSuccess && HistoryItem.InboxMessage != null) {
                    try {
                        HistoryItem.InboxMessage.ArchiveMessage((Manager) DroidManager.Instance);
                    } catch (Exception) {}
                }
            });

            RunOnUIThread(() => {
                LoadingComponent.ToggleLoading(false);

                if(!isSuccess) {
                    var errorDialog = new AlertDialogError(Activity, GetString(Resource.String.history_review_title), GetString(Resource.String.dialog_error_message), null, null);

                    errorDialog.Show();

                    return;
                }

                AlertDialogMessage alertDialog = null;
                // The success button dismisses the dialog, sets HistoryFragment.ShouldReload so
                // the list refreshes, and navigates back.
                alertDialog = new AlertDialogMessage(Activity, GetString(Resource.String.history_review_dialog_success_title), null, null, null, null, (c, e) => {
                    alertDialog.Dismiss();

                    HistoryFragment.ShouldReload = true;

                    RequestReturnNavigation();
                });

                alertDialog.Show();
            });
        }

        #region Component Events

        private void RateStarButtonClickEvent(object sender, EventArgs e) {
            var btn = sender as ImageButton;
            var panel = btn?.Parent as LinearLayout;

            // The star supplies its 1-based position, and its parent container supplies the
            // question id. Any missing value ignores the click.
            var index = (int?) btn?.Tag;
            var questionId = (int?) panel?.Tag;

            if(!index.HasValue || panel == null || !questionId.HasValue) {
                return;
            }

            // Example: tapping the third star gives index 3. Children 0 to 2 switch on in Color_1
            // and the rest switch off. Only index 5 and above uses yellow. Tints apply only when
            // ApplyRatingStarTint is set.
            var color = index.Value > 4 ? Utils.YellowColor : DroidManager.Configuration.AppConfig.Color_1;

            for(var i = 0; i < panel.ChildCount; i++) {
                if(panel.GetChildAt(i) is ImageButton star) {
                    if(i < index.Value) {
                        star.SetImageResource(Resource.Drawable.rating_star_on);

                        if(DroidManager.Configuration.AppConfig.HistoryPageConfig.ApplyRatingStarTint) {
                            star.ImageTintList = ColorStateList.ValueOf(color);
                        }
                    } else {
                        star.SetImageResource(Resource.Drawable.rating_star_off);

                        if(DroidManager.Configuration.AppConfig.HistoryPageConfig.ApplyRatingStarTint) {
                            star.ImageTintList = ColorStateList.ValueOf(Utils.LightGrayColor);
                        }
                    }
                }
            }

            // Inserts or overwrites, so a later tap replaces the earlier rating.
            if(!Answers.ContainsKey(questionId.Value)) {
                Answers.Add(questionId.Value, index.Value);
            } else {
                Answers[questionId.Value] = index.Value;
            }

            // Only ever enables the button, since a rating cannot be cleared once given.
            if(ValidateAnswers()) {
                RateButton.Enabled = true;
            }
        }

        private void InputTextFieldAfterTextChangedEvent(object sender, string e) {
            var textField = sender as TextFieldComponent;
            var questionId = (int?) textField?.Tag;

            if(!questionId.HasValue) {
                return;
            }

            // The latest text is stored as is, including an empty string.
            if(!Answers.ContainsKey(questionId.Value)) {
                Answers.Add(questionId.Value, e);
            } else {
                Answers[questionId.Value] = e;
            }
        }

        private void ToggleCheckBoxCheckedChangeEvent(object sender, CompoundButton.CheckedChangeEventArgs e) {
            var checkBox = sender as CheckBox;
            var questionId = (int?) checkBox?.Tag;

            if(!questionId.HasValue) {
                return;
            }

            // Stores the checked state as a bool, which SubmitSurveyAsync turns into "1" or "0".
            if(!Answers.ContainsKey(questionId.Value)) {
                Answers.Add(questionId.Value, e.IsChecked);
            } else {
                Answers[questionId.Value] = e.IsChecked;
            }
        }

        #endregion

        /// <summary>
        /// True when every rating question has an int answer above zero. Text and toggle answers
        /// are not checked, and the result is true when there are no rating questions.
        /// </summary>
        private bool ValidateAnswers() {
            var questionIds = Questions
                .Where(query => query.Tipo == Pergunta.TipoPergunta.Classificacao)
                .Select(query => query.Id)
                .ToList();

            foreach (var id in questionIds) {
                if(!Answers.ContainsKey(id)) {
                    return false;
                }

                if((Answers[id] as int?).GetValueOrDefault() <= 0) {
                    return false;
                }
            }

            return true;
        }

        private void RateButtonClickEvent(object sender, EventArgs e) {
            // Checks again on click, so the button's enabled state is not relied on alone.
            if(!ValidateAnswers()) {

                return;
            }

            SubmitSurveyAsync();
        }

        #region Fragments Lifetime

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            return inflater.Inflate(Resource.Layout.HistoryReviewFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);

            // Uses the transaction's LOJA unless the linked store entity has a non-blank Name.
            var store = HistoryItem.LoyaltyTransaction.LOJA;

            if(!string.IsNullOrWhiteSpace(HistoryItem.Store?.entity?.Name)) {
                store = HistoryItem.Store.entity.Name;
            }

            var subtitle = GetString(Resource.String.history_review_subtitle);

            // A non-blank subtitle resource puts the store name in the header with that subtitle;
            // otherwise the header shows the review title.
            if(!string.IsNullOrWhiteSpace(subtitle)) {
                HookHeaderComponent(store, false, false);

                HeaderComponent.SetSubtitle(subtitle);
            } else {
                HookHeaderComponent(GetString(Resource.String.history_review_title), false, false);
            }

            StoreTextView.Text = store;
            BrandDateTextView.SetText(HistoryItem.GetBrandAndDateSpannable(Activity), TextView.BufferType.Spannable);
            TotalPointsTextView.SetText(HistoryItem.GetTotalAndPointsSpannable(Activity), TextView.BufferType.Spannable);

            DateTextView.Text = HistoryItem.LoyaltyTransaction.DATAHORA.ToString("dd/MM/yyyy - HH:mm");
            // The amount paid is formatted with pt-PT currency rules.
            TotalTextView.Text = UnifiedUtils.GetCurrencyString(HistoryItem.LoyaltyTransaction.Valor_pago, "pt-PT", false);

            // Only the out value is used; null points show "-".
            HistoryItem.GetPointsString(Activity, out int? points);

            PointsTextView.Text = points?.ToString() ?? "-";

            RateButton.Click -= RateButtonClickEvent;
            RateButton.Click += RateButtonClickEvent;

            // Questions load after the button is wired, and ApplyQuestions may then disable it.
            LoadQuestionsAsync();
        }

        #endregion
    }
}
