/*
 * Stores the anomaly model passed to Init for later reading.
 */
using Evolution.GameModel;
using UnityEngine;

public class AnomalyController : MonoBehaviour {
    public void Init(ModelAnomaly model) {
        Model = model;
    }

    public ModelAnomaly Model { get; private set; }
}
