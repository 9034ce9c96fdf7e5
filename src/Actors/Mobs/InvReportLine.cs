/*
 * Holds the label and icon references for one row of the damage table, which InvReportController
 * fills; it also creates a subscription set on enable and disposes it on disable.
 */
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class InvReportLine : MonoBehaviour
{
    private CompositeDisposable _subscriptions;
    public UILabel Col01;
    public UILabel Col02;
    public UILabel Col03;
    public UISprite Icon;
    private void Awake()
    {
    }
    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
    }
    private void OnDisable()
    {
        _subscriptions.Dispose();
    }
    private void Start()
    {
    }
    private void Update()
    {
    }
}
