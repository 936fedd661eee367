// The fader over scene loads: closes while the model's CoreComponent.CloseSceneLoaderFader is true, fading over 0.3 s.
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class SceneLoadingFader : BaseBindableBehaviour
    {
        public bool IsClosed { get; private set; }
        public float Alpha { get; private set; }

        private void Start()
        {
            BindChangeField(CoreComponent.CloseSceneLoaderFader, OnChange);
            OnChange();
        }

        private void OnChange()
        {
            IsClosed = Model.GetBool(CoreComponent.CloseSceneLoaderFader);
        }

        private void Update()
        {
            Alpha = Mathf.MoveTowards(Alpha, IsClosed ? 1f : 0f, Time.deltaTime / 0.3f);
        }
    }
}
