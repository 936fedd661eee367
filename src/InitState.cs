using DalriVex.FSM;

using UnityEngine;


namespace DalriVex.FlatArmy
{
  /// <summary>
  /// First state: it prepares localisation and the shared selection flags, then hands over to
  /// LoadDataState.
  /// </summary>
  class InitState : State
  {

    public InitState()
    {}

    public override string Enter(string prevState, params object[] args)
    {
      Debug.Log("--------- INIT ---------");

      L.Init();
      // The three parts are joined in this order to build the cache IV, LoadDataState.VIKey.
      LoadDataState.VIKey = HangarState.p1 + RegistrationState.KeyPart + TutorialCombatState.p3;

      Main.Instance.Data.Set("current_selected_item", null);
      Main.Instance.Data.Set("close_scene_loader_fader", false);

      return "LoadDataState";
    }
  }
}
