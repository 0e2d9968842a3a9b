/*
 * Shows a conversation between a hero and an NPC, with one main text and up to three answer
 * buttons. ReinitDialog must run first: it stores the continuation callback, resets the answer
 * counter, loads icons and names, and decides whether the local player owns the dialog. Each
 * SetSpeech call then fills either the main text or the next free answer slot and records that
 * answer's sender ID. Next hands the chosen sender, or null, to the callback and hides the
 * answers. Spawned objects go in m_toDestroy and are destroyed by Clear.
 */
using System;
using System.Collections.Generic;
using rpg.game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace rpg.ui
{
    public class Dialog : MonoBehaviour
    {
        [SerializeField] private DialogAnswer _AnswerText1;
        [SerializeField] private DialogAnswer _AnswerText2;
        [SerializeField] private DialogAnswer _AnswerText3;

        [SerializeField] private Text          _HeroName;
        [SerializeField] private RectTransform _HeroIcon;
        [SerializeField] private Text          _NPCName;
        [SerializeField] private RectTransform _NPCIcon;
        [SerializeField] private Text          _Text;

        [SerializeField] private Button     _ButtonNext;
        [SerializeField] private GameObject _Back;
        [SerializeField] private Animator   _Animator;

        [SerializeField] private UnityEvent _OpenDialogActions;
        [SerializeField] private UnityEvent _ShowDialogActions;
        [SerializeField] private UnityEvent _CloseDialogActions;

        /// <summary>
        /// Continuation set by ReinitDialog; both Next overloads call it without a null check.
        /// </summary>
        private Action<string> m_next;
        private NavigationBuilder m_navigation;
        /// <summary>
        /// Next free answer slot, 0 to 2; only ReinitDialog resets it, and each answer speech
        /// advances it.
        /// </summary>
        private int m_speechIndex;
        /// <summary>
        /// True when the dialog's hero is the current hero; it gates button interactivity and
        /// keyboard answers.
        /// </summary>
        private bool m_dialogOwner;
        /// <summary>
        /// Sender ID per answer slot, indexed like m_speechIndex; Next(index) passes
        /// m_senders[index] to m_next.
        /// </summary>
        private string[] m_senders = new string[3];

        /// <summary>
        /// Objects created for the current dialog, including subclass slots; Clear destroys their
        /// GameObjects.
        /// </summary>
        protected List<Component> m_toDestroy = new List<Component>();

        private void Awake()
        {
            m_navigation = new NavigationBuilder(gameObject);
            m_navigation.SetNavigationMode(NavigationBuilder.NavigationMode.Vertical);
            m_navigation.SetIncludeNotActive();
        }

        public void Next(int index)
        {
            // The range check and the switch refuse a slot that is missing or inactive, e.g.
            // Next(2) does nothing when only two answers were set.
            if (index < 0 || index > 2) return;

            switch (index)
            {
                case 0:
                    if(!_AnswerText1 || !_AnswerText1.gameObject.activeSelf)
                        return;
                    break;
                case 1:
                    if (!_AnswerText2 || !_AnswerText2.gameObject.activeSelf)
                        return;
                    break;
                case 2:
                    if (!_AnswerText3 || !_AnswerText3.gameObject.activeSelf)
                        return;
                    break;
            }

            m_next(m_senders[index]);
            HideAnswers();
        }

        public void Next()
        {
            // Plain continuation with no chosen answer passes null as the sender.
            m_next(null);
            HideAnswers();
        }

        public void Open()
        {
            _Back.SetActive(true);
            gameObject.SetActive(true);
            _OpenDialogActions.Invoke();
            UpdateNavigation();
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
            _Back.SetActive(visible);

            // Hiding destroys the spawned icons, so ReinitDialog has to run again to reload them.
            if (visible)
                _ShowDialogActions.Invoke();
            else
                Clear();
        }


        /// <summary>
        /// Unlike SetVisible(false), this leaves this GameObject's active state unchanged and only
        /// hides the backdrop; close actions fire before cleanup.
        /// </summary>
        public void Close()
        {
            _CloseDialogActions.Invoke();
            _Back.SetActive(false);
            Clear();

        }

        /// <summary>
        /// Only the owner can answer by key; the else-if chain handles at most one answer per
        /// frame, and answer 1 takes priority.
        /// </summary>
        public void ManualUpdate(float dt)
        {
            if(m_dialogOwner)
            {
                if (GameInput.dialogAnswer1.down)
                {
                    if (_AnswerText1 && _AnswerText1.gameObject.activeSelf)
                        _AnswerText1.SelelectAnswer();
                }
                else if (GameInput.dialogAnswer2.down)
                {
                    if (_AnswerText2 && _AnswerText2.gameObject.activeSelf)
                        _AnswerText2.SelelectAnswer();

                }
                else if (GameInput.dialogAnswer3.down)
                {
                    if (_AnswerText3 && _AnswerText3.gameObject.activeSelf)
                        _AnswerText3.SelelectAnswer();

                }
            }
        }

        private void Clear()
        {
            // The check skips entries that were already destroyed or null; the list is then
            // emptied so each object is destroyed only once.
            foreach (var c in m_toDestroy)
                if (c) Destroy(c.gameObject);

            m_toDestroy.Clear();
        }

        public void ReinitDialog(QHEvents.StartDialogParams data, Action<string> next)
        {
            // Null data keeps the previous dialog state unchanged.
            if (data == null)
                return;

            Clear();

            m_next = next;
            m_speechIndex = 0;
            m_dialogOwner = data.heroID == App.game.currentHeroID;

            LoadIcon(GameHelpers.GetHeroDialogIconPath(data.heroID), _HeroIcon);
            LoadIcon(data.npcIcon, _NPCIcon);

            if (_HeroName) _HeroName.text = GameHelpers.GetHeroName(data.heroID);
            if (_NPCName) _NPCName.text = data.npcName;

            if (_ButtonNext) _ButtonNext.interactable = m_dialogOwner;

            if (_AnswerText1) _AnswerText1.SetDialogOwner(m_dialogOwner);
            if (_AnswerText2) _AnswerText2.SetDialogOwner(m_dialogOwner);
            if (_AnswerText3) _AnswerText3.SetDialogOwner(m_dialogOwner);

            HideAnswers();
        }

        public void SetSpeech(QHEvents.DialogSpeechParams speech, string senderID)
        {
            if (speech == null)
                return;

            // A branch speech, or a dialog without a first answer slot, goes to the main text and
            // uses no slot.
            if (!_AnswerText1 || speech.branch)
            {
                SetText(_Text, speech.text);
                UpdateNavigation();
                return;
            }

            // Answer speeches fill slots in arrival order (first to slot 0, third to slot 2); a
            // fourth hits default and is dropped without storing a sender or advancing the index.
            switch (m_speechIndex)
            {
                case 0:
                    SetText(_AnswerText1, speech.text);
                    break;
                case 1:
                    SetText(_AnswerText2, speech.text);
                    break;
                case 2:
                    SetText(_AnswerText3, speech.text);
                    break;
                default:
                    return;
            }

            m_senders[m_speechIndex] = senderID;

            UpdateNavigation();
            // The index is incremented only after the sender is stored, so slot and sender stay
            // paired.
            ++m_speechIndex;
        }

        

        private void SetText(Text t, string text)
        {
            if (!t) return;

            // The key is localized before display, and the text object is activated in case
            // HideAnswers or the prefab left it hidden.
            t.text = Localization.GetLocationText(text);
            t.gameObject.SetActive(true);
        }

        private void SetText(DialogAnswer t, string text)
        {
            if (!t) return;

            t.SetText(Localization.GetLocationText(text));
            t.gameObject.SetActive(true);
        }

        private void HideAnswers()
        {
            Hide(_AnswerText1);
            Hide(_AnswerText2);
            Hide(_AnswerText3);
        }

        private void Hide(MonoBehaviour mb)
        {
            if (mb) mb.gameObject.SetActive(false);
        }

        private void UpdateNavigation()
        {
            m_navigation.BuildNavigation();
            m_navigation.SelectFirst();
        }

        /// <summary>
        /// The result is added unchecked; Clear's truthiness test handles null entries.
        /// </summary>
        private void LoadIcon(string path, RectTransform parent)
        {
            var rt = GameHelpers.LoadUIIcon(path, parent);
            m_toDestroy.Add(rt);
        }

    }
}
