/*
 * A pooled list item for a Person: a character view, an energy bar and a marker shown when energy
 * is empty. Setting Person stores the value and calls Refresh. On first use Refresh spawns a
 * CharacterView from the "views" pool into characterContainer, then passes the person and energy
 * to the child views. Clear returns that CharacterView to the pool and drops the person, so the
 * next Refresh spawns a new one.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using OblaVan;

namespace DriftwoodIsland
{
    public class PersonItemView : ContainerView<Person>
    {
        [SerializeField] protected RectTransform characterContainer;
        [SerializeField] protected EnergyView energyView;
        [SerializeField] protected Image deadImage;

        protected CharacterView characterView;
        protected Person person;
        
        public Person Person
        {
            set
            {
                person = value;
                Refresh();
            }
            get { return person; }
        }

        public override void Init()
        {
            base.Init();
            // The existing character view is initialised before Clear returns it to the pool.
            if(characterView != null)
                characterView.Init();
            Clear();
            energyView.Init();
        }

        public override void Refresh()
        {
            // Refresh reads person.Energy, so person must be set before it is called.
            if (characterView == null)
            {
                characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer).GetComponent<CharacterView>();
                characterView.transform.localScale = Vector3.one;
                (characterView.transform as RectTransform).anchorMin = Vector2.zero;
                (characterView.transform as RectTransform).anchorMax = Vector2.zero;
                (characterView.transform as RectTransform).anchoredPosition = Vector2.zero;
                // As the first sibling, the character is drawn behind the container's other
                // children.
                characterView.transform.SetAsFirstSibling();
            }
            characterView.Person = person;
            energyView.Energy = person.Energy;
            // SetActive is called only when the marker's state needs to change.
            if (person.Energy.IsEmpty() && !deadImage.gameObject.activeSelf)
                deadImage.gameObject.SetActive(true);
            else if(!person.Energy.IsEmpty() && deadImage.gameObject.activeSelf)
                deadImage.gameObject.SetActive(false);
        }

        

        public void TakeDamage()
        {
            // Assigning the same person again runs Refresh, so the energy bar and marker are
            // current before the hit animation plays.
            Person = person;
            characterView.TakeDamage();
        }
        
        public override void Clear()
        {
            base.Clear();
            person = null;
            if (characterView != null)
            {
                characterView.Clear();
                PoolManager.Pools["views"].Despawn(characterView.transform);
                characterView = null;
            }
        }
    }
}
