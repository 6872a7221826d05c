/*
 * Shows one passive skill slot on a pet and lets the player re-roll it. ImportSkillInfo fills the
 * sprite and labels. OnRefreshPassiveSkill asks for confirmation, posts the slot index and pet
 * serial ID to the passive skill API, re-imports the returned skill for the same slot and stores
 * the new passive list on the cached player pet. The request sends the private fields that
 * ImportSkillInfo sets, so a cell must be imported before its button is used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet.Skill;

namespace GameEngine_Pet {
	public class PassiveSkillCell : MonoBehaviour {
        public UISprite SlotNumber;
        public UILabel SkillNameLabel;
        public UILabel SkillDescLabel;
        public UIButton RefreshBtn;
        private SkillInfo_v2 _skillInfo;
        private string _petSerialId;
        private int _slotIndex = 0;
        private string _skillPrefixName = "天賦";
        /// <summary>
        /// Hex color codes keyed by name; only "red" and "orange" are read here.
        /// </summary>
        private Dictionary<string, string> _qualityColorCode = new Dictionary<string, string>()
        {
            {"red","ff3600"},
            {"green","22ac38"},
            {"blue","00a0e9"},
            {"purple","a200ff"},
            {"orange","f39700"}
        };

        public void ImportSkillInfo(SkillInfo_v2 skillInfo, string petSerialId, int slotIndex = 0)
        {
            _skillInfo = skillInfo;
            _petSerialId = petSerialId;
            _slotIndex = slotIndex;
            // A null skill still records the pet and slot, but the sprite and labels keep their
            // previous content.
            if (skillInfo != null)
            {
                string qualityPrefix;
                // Slot 0 uses the red color and the first prefix text; every other slot uses
                // orange and the second prefix.
                if (slotIndex == 0)
                {
                    qualityPrefix = _qualityColorCode["red"];
                    this._skillPrefixName = "天賦";
                }
                else
                {
                    qualityPrefix = _qualityColorCode["orange"];
                    this._skillPrefixName = "覺醒";
                }
                
                SlotNumber.color = Converter.hexToColor(qualityPrefix);
                // The bracketed hex opens a colored span in the label text and [-] closes it.
                SkillNameLabel.text = "[" + qualityPrefix + "]" + _skillPrefixName + ": " + skillInfo.Name + "[-]";
                SkillDescLabel.text = skillInfo.Description;
            }
        }

        public void OnRefreshPassiveSkill(GameObject sender)
        {
            string alertMsg;
            if (_skillInfo != null)
            {
                // The confirmation text names the current skill in orange when there is one.
                alertMsg = "洗練將會獲得新的覺醒技能并替換目前的 [" + this._qualityColorCode["orange"] + "]" + _skillInfo.Name + "[-] ，是否確定洗練？";
            }
            else
            {
                alertMsg = "洗練將會獲得新的覺醒技能，是否確定洗練？";
            }
            // Nothing is sent unless the player confirms the alert.
            System.Action CheckAlertOptionOK = delegate {
                Hashtable dataDictionary = new Hashtable();
                dataDictionary.Add("skill_index", _slotIndex);
                dataDictionary.Add("pet_serial_id", _petSerialId);

                APIRequest request = new APIRequest(APIPath.GeneratePassiveSkill, NetworkHandler.HTTP_METHOD_POST, dataDictionary);
                Utility.showLoadingIndicator(false, 0.5f);

                APIRequester.Instance.SendAPIRequestWithResponse(
                                     request,
                                     delegate(SimpleJSON.JSONNode responseJSONNode)
                                     {
                                         Utility.hideHalfLoadingIndicator();
                                         // The first entry of the response's pet array is parsed
                                         // as a full pet record, and its passive skill at this
                                         // slot index refreshes the cell.
                                         PetSerializedData_v2 petData = new PetSerializedData_v2(responseJSONNode["pet"][0]);
                                         // 刷新牌面
                                         this.ImportSkillInfo(petData.PassiveSkills[_slotIndex], this._petSerialId, this._slotIndex);
                                         // 更新資料
                                         var detailPetInfo = MainGameController.RunningGame.playerInfo.PetList[this._petSerialId];
                                         // The cached pet in the player's list receives the whole
                                         // new passive list, not just this slot.
                                         detailPetInfo.PassiveSkills = petData.PassiveSkills;
                                         
                                         //播放動畫
                                         GameObject effectObj = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Other/LightBurst")) as GameObject;
                                         effectObj.transform.parent = this.gameObject.transform;
                                         effectObj.transform.localPosition = Vector3.zero;
                                         effectObj.transform.localScale = Vector3.one;
                                         // The render order is reset from this cell's widget
                                         // depth, and the effect is destroyed after 3 seconds.
                                         Utility.ResetRenderOrder(effectObj, this.gameObject.GetComponent<UIWidget>().depth, true);
                                         Destroy(effectObj, 3);
                                     },
                                     delegate(WWW www, APIError apiError)
                                     {
                                         // On failure only the loading indicator is hidden, and
                                         // the cell and cached data stay unchanged.
                                         Utility.hideHalfLoadingIndicator();
                                     },
                                     15.0f, 30);
            };
            Utility.ShowAlertWithCancel("提示", alertMsg, CheckAlertOptionOK);
        }
    }
}
