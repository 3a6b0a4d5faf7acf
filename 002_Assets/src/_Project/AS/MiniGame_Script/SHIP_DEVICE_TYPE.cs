// Keys of the airship's device experience (AS_AirShipData.shipDeviceExp) beyond the devices of AS_AIRSHIP_DEVICE.
public enum SHIP_DEVICE_TYPE { SMELTING = 9 }
