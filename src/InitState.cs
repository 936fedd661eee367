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
      // The three parts must be joined in this order to build LoadDataState.p0.
      LoadDataState.p0 = HangarState.p1 + RegistrationState.p2 + TutorialCombatState.p3;

      Main.Instance.Data.Set("current_selected_item", null);
      Main.Instance.Data.Set("close_scene_loader_fader", false);

      return "LoadDataState";
    }
  }
}
