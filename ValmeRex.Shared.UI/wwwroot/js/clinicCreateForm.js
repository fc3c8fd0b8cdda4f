// Reads the "create clinic" fields of the clinic choice page.
export function read(formElement) {
    const value = id => {
        const input = formElement.querySelector("#" + id);
        return input ? input.value.trim() : "";
    };
    return {
        name: value("clinic-create-name"),
        key: value("clinic-create-key"),
        description: value("clinic-create-description") || null
    };
}
