/*
 * Entity contract for an equipment livery data key set from a string, with a presence check and
 * add, replace and remove.
 */
using System;

public interface IDataKeyEquipmentLiveryEntity
{
    PhantomBrigade.Data.DataKeyEquipmentLivery dataKeyEquipmentLivery { get; }
    bool hasDataKeyEquipmentLivery { get; }

    void AddDataKeyEquipmentLivery(String newS);
    void ReplaceDataKeyEquipmentLivery(String newS);
    void RemoveDataKeyEquipmentLivery();
}
