/*
 * Shows short text notes on the HUD using a pool of at most three Note objects. The constructor
 * places the prefab under the HUD canvas and keeps the HUD as the updater for note timers.
 * ShowMessage takes a note from GetInvisibleNote, sets how long it stays and shows it. Each Note
 * has its own label, a concealer built from the shared builder, and a timer that hides the note
 * when it runs out.
 */
using Client.UI;
using Client.UI.Concealers;
using Client.UI.Concealers.Builders;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Game.HUD
{
    internal class Messenger
    {
        private Transform notePrefab;
        private Transform contentTransform;
        /// <summary>
        /// Pool of notes. Index 0 is the Message child already inside the instantiated prefab;
        /// later entries are clones of the prefab's own Message child, placed under Content.
        /// </summary>
        private readonly List<Note> notes = new List<Note>();
        private IObservable<IUpdatable> updater;

        private const int maxNotes = 3;
        /// <summary>
        /// Index returned by the previous GetInvisibleNote call. Once the pool is full, the next
        /// pick is the index after this one.
        /// </summary>
        private int lastNote = 0;

        public readonly Transform transform;
        private ConcealerBuilder concealerBuilder;

        public Messenger(HUDView hud, string path)
        {
            var prefab = Resources.Load<Transform>(path);
            notePrefab = prefab.Find("Content/Message");

            transform = UnityEngine.Object.Instantiate(prefab, hud.canvas.transform, false);
            contentTransform = transform.Find("Content");
            concealerBuilder = new AlphaScaleConcealerBuilder(hud);
            updater = hud;
        }

        public void ShowMessage(string message, float time = 5.0f)
        {
            Note note = GetInvisibleNote();
            note.ShowTime = time;
            note.Show(message);
        }

        /// <summary>
        /// The first call adds the built-in note, then a clone, and returns index 1. The second
        /// call adds a third note and returns 2. After that the picks wrap as 0, 1, 2, 0 and so on.
        /// The pick ignores IsVisible, so a note still on screen is reused and its text and timer
        /// start over.
        /// </summary>
        private Note GetInvisibleNote()
        {
            if (notes.Count == 0)
            {
                notes.Add(new Note(transform.Find("Content/Message"), concealerBuilder, updater));
            }

            int noteNum = -1;

            if (notes.Count < maxNotes)
            {
                notes.Add(InstantiateNewNote()); 
                noteNum = notes.Count - 1;
            }
            else
            {
                noteNum = lastNote + 1;
                // Example: lastNote 2 gives 3, which wraps to 0.
                if (noteNum >= maxNotes)
                {
                    noteNum -= maxNotes;
                }
            }

            lastNote = noteNum;

            return notes[noteNum];
        }

        private Note InstantiateNewNote()
        {
            return new Note(UnityEngine.Object.Instantiate(notePrefab, contentTransform, false), concealerBuilder, updater);
        }

        private class Note
        {
            private Transform transform;
            private ITextMeshProUGUIAdapter messageLabel;
            private IObjectConcealer concealer;
            private UITimer timer;

            public Note(Transform root, ConcealerBuilder concealerBuilder, IObservable<IUpdatable> timerUpdater)
            {
                transform = root;
                messageLabel = root.GetComponent<ITextMeshProUGUIAdapter>();
                timer = new UITimer(timerUpdater);
                ShowTime = 5.0f;
                timer.OnTimeElapsed.AddListener(Hide);

                // The builder is shared by every note, so its target has to be set just before
                // BuildConcealer; each new note overwrites the previous target.
                concealerBuilder.TargetObject = transform.gameObject;
                concealer = concealerBuilder.BuildConcealer();
            }

            public float ShowTime
            {
                set
                {
                    // A negative time is clamped to 0, so the timer never gets a negative
                    // interval.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    timer.SetInterval(value);
                }
            }

            public bool IsVisible
            {
                get { return concealer.IsVisible; }
            }

            public void Show(string message)
            {
                messageLabel.Text = message;
                // Moving the note to the last sibling draws the newest note over the older ones.
                transform.SetAsLastSibling();
                concealer.Show();
                timer.Start();
            }

            public void Hide()
            {
                concealer.Hide();
            }
        }
    }
}
