/*
 * Plain data record for one person's animation, holding the view, its destination, the type, the
 * running coroutine and an order, plus a random RGB color with full alpha picked at construction.
 */
using UnityEngine;
using DriftwoodIsland;

namespace OblaVan
{
    public class PersonAnimation
    {
        public PersonView view;
        public RectTransform destination;
        public PersonAnimationType type;
        public Coroutine coroutine;
        public int order;
        public Color color;

        public PersonAnimation()
        {
            color = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
        }
    }
}
