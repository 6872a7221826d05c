/*
 * Turns one draw-machine entry of a SimpleJSON node into a plain record. The constructor reads the
 * id, the banner list, the single and ten-draw costs, the ticket, ten-draw and free-draw flags,
 * and the start and expiry times. The properties then return these values. When the node is null
 * or has no "id" key, nothing is read, so every field keeps its default: null lists and costs,
 * false flags and zero times.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class DataDrawMachine {

    private int	m_MachineID;
    private List<string> m_PoolList;
    private List<BannerData> m_BannerDataList;
    private bool m_CanUseTicket;
    private bool m_CanMultiDraw;
    private int m_StartTime;
    private int	m_ExpiryTime;
	private RewardData m_SingleCost;
	private RewardData m_MultiCost;
	private bool m_CanUseFreeDraw;

    public DataDrawMachine( JSONNode nodeData)
    {
        if (nodeData != null && nodeData["id"] != null)
        {
            this.MachineID = nodeData["id"].AsInt;
            this.m_BannerDataList = new List<BannerData>();
            // If the banner_details key is missing, or its text is "null", the list stays empty
            // rather than null, because it is created just above.
            if(nodeData["banner_details"] != null && nodeData["banner_details"].Value != "null") {
                foreach(JSONNode jBanner in nodeData["banner_details"].AsArray) {
                    BannerData tBanner = new BannerData();
                    tBanner.BannerLink = jBanner["path"].Value;
					// Only banners that carry animation_pet_id get the pet-animation addon; the
					// others keep BannerData's default addon and data.
					if (jBanner["animation_pet_id"] != null){
                        tBanner.AddonType = BannerData.EAddon.PetAnimation;
                        tBanner.Data = jBanner["animation_pet_id"].Value;
                    }
                    this.m_BannerDataList.Add(tBanner);
                }
            }

			// Only the first element of draw_once_cost is used, and unlike the ten-draw cost this
			// key is read without a presence check.
			m_SingleCost = new RewardData(nodeData["draw_once_cost"][0]);

   
            // Any non-zero value counts as true and 0 as false. The ten-draw and free-draw flags
            // below follow the same rule and stay false when their keys are absent.
            this.CanUseTicket = (nodeData["can_use_item"].AsInt == 0) ? false : true;

            if(nodeData["can_draw_ten_times"] != null) {
                this.CanMultiDraw = (nodeData["can_draw_ten_times"].AsInt == 0) ? false : true;
            }

            if(nodeData["draw_ten_times_cost"] != null) {
				m_MultiCost =  new RewardData(nodeData["draw_ten_times_cost"][0]);
            }

            if(nodeData["free_draw"] != null) {
                this.m_CanUseFreeDraw = (nodeData["free_draw"].AsInt == 0) ? false : true;
            }

            this.StartTime = nodeData["start_time"].AsInt;
            this.ExpireTime = nodeData["expiry_time"].AsInt;
        }
    }

    public int MachineID
    {
        set
        {
            this.m_MachineID = value;
        }
        get
        {
            return this.m_MachineID;
        }
    }

    public List<BannerData> BannerDataList
    {
        get
        {
            return this.m_BannerDataList;
        }
    }

    public bool CanUseTicket
    {
        set
        {
            this.m_CanUseTicket = value;
        }
        get
        {
            return this.m_CanUseTicket;
        }
    }

    public bool CanMultiDraw {
        set {
            this.m_CanMultiDraw = value;
        }
        get {
            return this.m_CanMultiDraw;
        }

    }

    public int StartTime
    {
        set
        {
            this.m_StartTime = value;
        }
        get
        {
            return this.m_StartTime;
        }
    }
    public int ExpireTime
    {
        set
        {
            this.m_ExpiryTime = value;
        }
        get
        {
            return this.m_ExpiryTime;
        }
    }

	public RewardData SingleCost {
		get {
			return m_SingleCost;
		}
	}

	public RewardData MultiCost {
		get {
			return m_MultiCost;
		}
	}

	public bool CanFreeDraw
	{
		get {
			return m_CanUseFreeDraw;
		}
	}


}
