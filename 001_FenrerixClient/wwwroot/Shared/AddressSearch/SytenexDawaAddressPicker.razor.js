// Module of SytenexDawaAddressPicker (imported as ./Shared/AddressSearch/SytenexDawaAddressPicker.razor.js).
// Address autocomplete with dawa-autocomplete2 (npm, copied to lib/ by the build) against the DAWA service
// under <base>/dawa, where the server maps its local DAWA replacement (stubs/Fenrerix.Dawa).
import { dawaAutocomplete } from '../../lib/dawa-autocomplete2/js/unfilled/dawa-autocomplete2.es.min.js';

const emptyToNull = value => (value === undefined || value === null || value === '' ? null : String(value));

// DAWA autocomplete item ("adresse" or "adgangsadresse") -> Fenrerix.Shared.ResultAddress.
function toResultAddress(selected) {
    const data = selected.data || {};
    const isUnit = selected.type === 'adresse';
    return {
        accessAddressId: emptyToNull(isUnit ? data.adgangsadresseid : data.id),
        road: emptyToNull(data.vejnavn),
        number: emptyToNull(data.husnr),
        floor: emptyToNull(isUnit ? data.etage : null),
        door: emptyToNull(isUnit ? data['dør'] : null),
        supplementalCity: emptyToNull(data.supplerendebynavn),
        municipalityCode: emptyToNull(data.kommunekode),
        postal: emptyToNull(data.postnr),
        city: emptyToNull(data.postnrnavn)
    };
}

// Sets up the autocomplete on <input id="dawa-autocomplete-input">; on select the chosen address goes to the
// static [JSInvokable] method `invokableMethodName` of Fenrerix.Client (AddressSearchModal.UpdateAddressModel).
export function addressAutocomplete(invokableMethodName) {
    const input = document.getElementById('dawa-autocomplete-input');
    if (!input || input.__fenrerixDawa) {
        return;
    }
    input.__fenrerixDawa = dawaAutocomplete(input, {
        baseUrl: new URL('dawa', document.baseURI).href,
        select: selected => DotNet.invokeMethodAsync('Fenrerix.Client', invokableMethodName, toResultAddress(selected))
    });
}
