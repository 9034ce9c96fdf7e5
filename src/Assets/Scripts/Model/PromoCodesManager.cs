/*
 * Sends a promo code to the server and exposes progress as an observable state that moves from
 * None to SendPromoCode and then to Success or Fail. On a response, known server error tokens
 * found in the response text are mapped to localized messages. Otherwise a complete payload grants
 * the bonus, records the code in saved values and publishes PromoCodeTaken. PrepareForView clears
 * a finished state before the view is shown, and GameRestarted resets the state unconditionally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Evolution.Protocols;
using ServerData;
using UnityEngine;
using Evolution.Protocols.Battle;

class PromoCodesManager
{
    public enum SendPromoCodeStateE
    {
        None,
        SendPromoCode,
        Success,
        Fail
    }

    public Yarx.Subjects.UnityBehavior<SendPromoCodeStateE> SendPromoCodeState = new Yarx.Subjects.UnityBehavior<SendPromoCodeStateE>(SendPromoCodeStateE.None);

    public string ErrorCode = string.Empty;

    /// <summary>
    /// Maps server error tokens to phrase keys, and several tokens share a phrase. The first token
    /// found in the response, in enumeration order, decides the message.
    /// </summary>
    private readonly Dictionary<string, string> ErrorCodes = new Dictionary<string, string> {
        { "ERROR_UNKNOWN_USER", "PromoCodeErrorUserNotFound" },
        { "ERROR_NOT_FOUND_USER", "PromoCodeErrorUserNotFound" },
        { "ERROR_NOT_FOUND_PROMOCODE", "PromoCodeErrorInvalidPromoCode" },
        { "ERROR_PROMOCODE_INVALID", "PromoCodeErrorInvalidPromoCode" },
        { "ERROR_PROMOCODE_USED", "PromoCodeErrorUsedPromoCode" },
        { "ERROR_PROMOCODE_GROUP_COOLDOWN", "PromoCodeErrorCooldown" },
        { "ERROR_PROMOCODE_EXPIRE", "PromoCodeErrorExpire" },
    };

    public void PrepareForView()
    {
        if (SendPromoCodeState.CurrentValue == SendPromoCodeStateE.Success ||
            SendPromoCodeState.CurrentValue == SendPromoCodeStateE.Fail)
        {
            ErrorCode = string.Empty;
            SendPromoCodeState.OnNext(SendPromoCodeStateE.None);
        }
    }

    public void SendPromoCode(string code)
    {
        // The check states the precondition that no send is already in progress.
        Invs.Inv(SendPromoCodeState.CurrentValue != SendPromoCodeStateE.SendPromoCode, "SendPromoCodeState.CurrentValue != SendPromoCodeStateE.SendPromoCode");
        var incomeUrl = "incomeUrl";
        var postParams = new[] {
            System.Tuple.Create("promo_code", code),
        };

        SendPromoCodeState.OnNext(SendPromoCodeStateE.SendPromoCode);
        ModelGame.I.Client.Server.RequestPost(incomeUrl, "promo_code", postParams, null, OnSendFinished);
    }

    private void OnSendFinished(Evolution.Client.ServerCommand cmd)
    {
        bool success = cmd.State == Evolution.Client.ServerCommand.StateE.Successs;
        // This default message stays in place on every failing path that does not find a known
        // error token.
        ErrorCode = "UNKNOWN ERROR";
        if (success)
        {
            string error = null;
            foreach (var e in ErrorCodes)
            {
                // A plain substring match on the raw response text, applied even when the request
                // itself succeeded.
                if (cmd.Response.Contains(e.Key)) {
                    Utils.LogWarning("EEEEEEEEEE", e.Value);
                    error = e.Value;
                    break;
                }
            }
            if(error != null)
            {
                ErrorCode = ModelGame.I.ServerData.GetPhrase(error);
            }
            else
            {
                var respJson = cmd.ResponseData;
                int uid = JsonUtils.JsonGetInt("uid", respJson, -1);
                string code = JsonUtils.JsonGet<string>("promo_code", respJson, null);
                int bonusId = JsonUtils.JsonGetInt("bonus_id", respJson, -1);
                Utils.LogWarning("PROMOCODES", uid, code, bonusId);
                // uid, promo_code and bonus_id must all be present. A missing one keeps -1 or
                // null, and the path falls through to Fail with the default message.
                if (uid != -1 && bonusId != -1 && !string.IsNullOrEmpty(code))
                {
                    var bonus = Utils.GetValueAlways(ModelGame.I.ServerData.Bonus, bonusId, null);
                    if (bonus != null)
                    {
                        ModelGame.I.Warehouse.AddBonus(bonus, AddBonusReasonE.PromoCode);
                        // Used codes are appended with a ";" separator, and the game is saved
                        // before Success is published.
                        ModelGame.I.Values.Append("donePromocodes", code + ";");
                        ModelGame.I.SaveGame();
                        SendPromoCodeState.OnNext(SendPromoCodeStateE.Success);
                        var bns = bonus.Items.MakeList(x => System.Tuple.Create(x.Item, x.Count));
                        CommandsStreams.Main.OnNext(new PromoCodeTaken(bns.ToArray()));
                        return;
                    }
                    else
                    {
                        Utils.LogWarning("PROMOCODES cant find bonus", bonusId);
                    }
                }

            }
        }
        // Reached when the transport fails, when an error token matched, when the payload is
        // incomplete or when the bonus id is unknown.
        Utils.LogWarning("PROMOCODESENDERROR", ErrorCode, cmd.Response);
        SendPromoCodeState.OnNext(SendPromoCodeStateE.Fail);
    }
    
    internal void GameRestarted() {
        SendPromoCodeState.OnNext(SendPromoCodeStateE.None);
    }
}
