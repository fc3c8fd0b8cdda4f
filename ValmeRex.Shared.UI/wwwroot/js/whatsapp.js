// WhatsApp helpers: opening a chat link, and Meta's embedded sign-up for connecting a number.

// Opens a wa.me link in a new window; false when the browser blocked the popup.
export function openLink(url) {
    const opened = window.open(url, "_blank");
    if (!opened) return false;
    opened.opener = null;
    return true;
}

let sdkLoading = null;

function loadFacebookSdk(config) {
    if (window.FB) return Promise.resolve(window.FB);
    if (sdkLoading) return sdkLoading;
    sdkLoading = new Promise((resolve, reject) => {
        window.fbAsyncInit = function () {
            window.FB.init({ appId: config.appId, autoLogAppEvents: true, xfbml: false, version: config.graphApiVersion });
            resolve(window.FB);
        };
        const script = document.createElement("script");
        script.async = true;
        script.defer = true;
        script.crossOrigin = "anonymous";
        script.src = "https://connect.facebook.net/en_US/sdk.js";
        script.onerror = () => { sdkLoading = null; reject(new Error("The Facebook SDK could not be loaded.")); };
        document.body.appendChild(script);
    });
    return sdkLoading;
}

// Runs Meta's embedded sign-up; reports the authorization code and the chosen account and number
// to OnSignupFinished (an empty code when the user cancelled).
export async function startEmbeddedSignup(config, coexistence, dotnetRef) {
    const FB = await loadFacebookSdk(config);
    let wabaId = "";
    let phoneNumberId = "";
    let signupEvent = "";

    const onMessage = e => {
        if (!/facebook\.com$/.test(new URL(e.origin).hostname)) return;
        try {
            const data = typeof e.data === "string" ? JSON.parse(e.data) : e.data;
            if (data && data.type === "WA_EMBEDDED_SIGNUP") {
                signupEvent = data.event || "";
                wabaId = (data.data && data.data.waba_id) || wabaId;
                phoneNumberId = (data.data && data.data.phone_number_id) || phoneNumberId;
            }
        } catch { /* not a sign-up message */ }
    };
    window.addEventListener("message", onMessage);

    const extras = { setup: {}, sessionInfoVersion: "3" };
    if (coexistence) extras.featureType = "whatsapp_business_app_onboarding";

    FB.login(response => {
        window.removeEventListener("message", onMessage);
        const code = (response && response.authResponse && response.authResponse.code) || "";
        dotnetRef.invokeMethodAsync("OnSignupFinished", code, wabaId, phoneNumberId, signupEvent || (code ? "FINISH" : "CANCEL"));
    }, {
        config_id: config.configurationId,
        response_type: "code",
        override_default_response_type: true,
        extras: extras
    });
}
